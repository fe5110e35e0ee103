/*
 * Holds a device's host, username and password as plain settable strings, with no checks; all
 * three are null until set.
 */
namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// Where and as whom a device connects.
  /// </summary>
  public class SOLNOTECDeviceTCPSProperties
  {
    private string _propHost;
    private string _propUsername;
    private string _propPassword;

    public SOLNOTECDeviceTCPSProperties()
    {
    }

    public string propHost { get => _propHost; set => _propHost = value; }
    public string propUsername { get => _propUsername; set => _propUsername = value; }
    public string propPassword { get => _propPassword; set => _propPassword = value; }
  }
}
