/*
 * Holds one day of a forecast as plain settable fields, with ToString giving a one-line log
 * summary.
 */
using System;

namespace SOLNOTEC.BaseClass
{
  public class SOLNOTECWeatherForecast
  {
    private DateTime _date = DateTime.MinValue;
    private string _conditions = String.Empty;
    private string _icon = String.Empty;
    private double _high;
    private double _low;
    private long _precipChance;

    public SOLNOTECWeatherForecast()
    {
    }

    public DateTime date { get => _date; set => _date = value; }
    public string conditions { get => _conditions; set => _conditions = value; }
    public string icon { get => _icon; set => _icon = value; }
    public double high { get => _high; set => _high = value; }
    public double low { get => _low; set => _low = value; }
    public long precipChance { get => _precipChance; set => _precipChance = value; }

    public override string ToString()
    {
      // Only the date part is printed. high and low use default number formatting with no
      // rounding, so 21.456 prints in full, and a precipChance of 40 shows as "Precip: 40%".
      return String.Format("[Forecast {0:yyyy-MM-dd} \"{1}\" High:{2} Low: {3} Precip: {4}%]", date, conditions, high, low, precipChance);
    }
  }
}
