/*
 * Stores the latest readings of a weather station on top of the base sensor device, from which
 * ToString takes temperature and humidity. Each group of readings (wind, rain, UV, solar
 * radiation, lightning, battery, forecast, alerts, sensors, elevation) comes with a has* flag, and
 * a reader is expected to check the flag before trusting the values. The three lists start out
 * empty rather than null, so counting or looping over them works until a caller assigns null
 * through a setter. Nothing here fetches or derives data; whoever fills the object sets each field
 * directly.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
  public class SOLNOTECWeatherDevice : SOLNOTECSensorDevice
  {
    private bool _hasWind;
    private double _windSpeed;
    private double _windGust;
    private double _windLull;
    private long _windDirection;
    private bool _hasRain;
    private bool _isRaining;
    private double _rainRate;
    private double _rainToday;
    private bool _hasUV;
    private double _uv;
    private bool _hasSolarRadiation;
    private long _solarRadiation;
    private bool _hasLightning;
    private long _lightningDistance;
    private long _lightningCount;
    /// <summary>
    /// DateTime.MinValue stands for "not set", just like updated below; these fields are never
    /// null.
    /// </summary>
    private DateTime _lightningTime = DateTime.MinValue;
    private bool _hasBattery;
    private double _batteryVolts;
    private bool _hasForecast;
    private string _conditions = String.Empty;
    /// <summary>
    /// ToString reads forecast.Count without a null check, so assigning null through the setter
    /// makes ToString throw.
    /// </summary>
    private List<SOLNOTECWeatherForecast> _forecast = new List<SOLNOTECWeatherForecast>();
    private DateTime _updated = DateTime.MinValue;
    private bool _hasAlerts;
    private List<SOLNOTECWeatherAlert> _alerts = new List<SOLNOTECWeatherAlert>();
    private bool _hasSensors;
    private List<SOLNOTECWeatherSensor> _sensors = new List<SOLNOTECWeatherSensor>();
    private bool _isStationPressure;
    private bool _hasElevation;
    private double _elevation;

    public SOLNOTECWeatherDevice()
    {
    }

    public bool hasWind { get => _hasWind; set => _hasWind = value; }
    public double windSpeed { get => _windSpeed; set => _windSpeed = value; }
    public double windGust { get => _windGust; set => _windGust = value; }
    public double windLull { get => _windLull; set => _windLull = value; }
    public long windDirection { get => _windDirection; set => _windDirection = value; }
    public bool hasRain { get => _hasRain; set => _hasRain = value; }
    public bool isRaining { get => _isRaining; set => _isRaining = value; }
    public double rainRate { get => _rainRate; set => _rainRate = value; }
    public double rainToday { get => _rainToday; set => _rainToday = value; }
    public bool hasUV { get => _hasUV; set => _hasUV = value; }
    public double uv { get => _uv; set => _uv = value; }
    public bool hasSolarRadiation { get => _hasSolarRadiation; set => _hasSolarRadiation = value; }
    public long solarRadiation { get => _solarRadiation; set => _solarRadiation = value; }
    public bool hasLightning { get => _hasLightning; set => _hasLightning = value; }
    public long lightningDistance { get => _lightningDistance; set => _lightningDistance = value; }
    public long lightningCount { get => _lightningCount; set => _lightningCount = value; }
    public DateTime lightningTime { get => _lightningTime; set => _lightningTime = value; }
    public bool hasBattery { get => _hasBattery; set => _hasBattery = value; }
    public double batteryVolts { get => _batteryVolts; set => _batteryVolts = value; }
    public bool hasForecast { get => _hasForecast; set => _hasForecast = value; }
    public string conditions { get => _conditions; set => _conditions = value; }
    public List<SOLNOTECWeatherForecast> forecast { get => _forecast; set => _forecast = value; }
    public DateTime updated { get => _updated; set => _updated = value; }
    public bool hasAlerts { get => _hasAlerts; set => _hasAlerts = value; }
    public List<SOLNOTECWeatherAlert> alerts { get => _alerts; set => _alerts = value; }
    public bool hasSensors { get => _hasSensors; set => _hasSensors = value; }
    public List<SOLNOTECWeatherSensor> sensors { get => _sensors; set => _sensors = value; }
    /// <summary>
    /// Plain flag with no effect inside this class; it is stored and returned as set.
    /// </summary>
    public bool isStationPressure { get => _isStationPressure; set => _isStationPressure = value; }
    public bool hasElevation { get => _hasElevation; set => _hasElevation = value; }
    public double elevation { get => _elevation; set => _elevation = value; }

    /// <summary>
    /// Groups whose has* flag is false print as N/A instead of zero readings. Humidity is formatted
    /// as a percentage, and the Conditions slot holds the lightning count/distance and the
    /// forecast count rather than the conditions text.
    /// </summary>
    public override string ToString()
    {
      // Fields left out of the summary include windLull, rainRate, UV, solar radiation, battery,
      // alerts and sensors. Example: with hasWind true, speed 12.34, gust 20 and direction 270,
      // the wind part is "12.3kph 20.0kph 270 degs". With no lightning and an empty forecast, the
      // line ends "Conditions: N/A, 0]". isRaining prints as True or False, and the f1 formats
      // follow the current culture.
      return "[Weather ID: " + ID + ", Name: " + Name +
                        ", Temperature: " + (hasTemperature ? $"{temperature:f1}°" : "N/A") +
                        ", Humidity: " + (hasHumidity ? $"{humidity:f1}%" : "N/A") +
                        ", Wind: " + (hasWind ? $"{windSpeed:f1}kph {windGust:f1}kph {windDirection} degs" : "N/A") +
                        ", Rain: " + (hasRain ? $"{isRaining}/{rainToday:f1}mm" : "N/A") +
                        ", Conditions: " + $"{(hasLightning ? $"{lightningCount}/{lightningDistance}km" : "N/A")}, {forecast.Count}]";
    }
  }
}
