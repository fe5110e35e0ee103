/*
 * Carries one weather alert as plain settable fields, with ToString giving a one-line summary for
 * logs.
 */
using System;

namespace SOLNOTEC.BaseClass
{
  public class SOLNOTECWeatherAlert
  {
    private string _id = String.Empty;
    private string _eventName = String.Empty;
    private string _headline = String.Empty;
    private string _severity = String.Empty;
    private DateTime _start = DateTime.MinValue;
    private DateTime _end = DateTime.MinValue;

    public SOLNOTECWeatherAlert()
    {
    }

    public string id { get => _id; set => _id = value; }
    public string eventName { get => _eventName; set => _eventName = value; }
    public string headline { get => _headline; set => _headline = value; }
    public string severity { get => _severity; set => _severity = value; }
    public DateTime start { get => _start; set => _start = value; }
    public DateTime end { get => _end; set => _end = value; }

    public override string ToString()
    {
      // Times print on a 12-hour clock with the AM/PM marker of the current culture; start and end
      // begin at DateTime.MinValue, so an alert whose times were never set shows year 0001 for
      // both.
      return String.Format("[Alert \"{0}\" [{1}] at {2:yyyy-MM-dd h:mm tt} - {3:yyyy-MM-dd h:mm tt}]", eventName, severity, start, end);
    }
  }
}
