/*
 * Describes one extra sensor attached to a weather station, with its kind, whether it is present,
 * and its readings, plus a one-line log summary.
 */
using System;

namespace SOLNOTEC.BaseClass
{
  public class SOLNOTECWeatherSensor
  {
    private string _id = String.Empty;
    private string _name = String.Empty;
    private SOLNOTECWeatherSensorKind _kind;
    private bool _isPresent;
    private double _temperature;
    /// <summary>
    /// Humidity starts at -1, not 0 like the other readings, so a sensor whose humidity was never
    /// set prints "humidity: -1".
    /// </summary>
    private long _humidity = -1;
    private double _value;
    private bool _isWet;

    public SOLNOTECWeatherSensor()
    {
    }

    public string id { get => _id; set => _id = value; }
    public string name { get => _name; set => _name = value; }
    public SOLNOTECWeatherSensorKind kind { get => _kind; set => _kind = value; }
    public bool isPresent { get => _isPresent; set => _isPresent = value; }
    public double temperature { get => _temperature; set => _temperature = value; }
    public long humidity { get => _humidity; set => _humidity = value; }
    public double value { get => _value; set => _value = value; }
    public bool isWet { get => _isWet; set => _isWet = value; }

    public override string ToString()
    {
      // A present sensor adds an empty string here, which leaves a double space before
      // "Temperature"; a sensor that is not present shows "<OFFLINE>" instead.
      return String.Format("[Sensor id: {0} {1} Kind: {2} {3} Temperature: {4} humidity: {5} value: {6} wet: {7}]",
        id, name, kind, isPresent ? "" : "<OFFLINE>", temperature, humidity, value, isWet);
    }
  }
}
