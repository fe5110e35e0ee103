using System;

namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// Base of every device model: its identity, its connection properties and whether it is
  /// available. Connect and Disconnect only keep that state, so a disposed device can be
  /// connected again.
  /// </summary>
  public class SOLNOTECBaseDevice : IDisposable
  {
    private string _ID = String.Empty;
    private string _Name = String.Empty;
    private string _URL = String.Empty;
    private bool _isAvailable;
    private SOLNOTECDeviceTCPSProperties _Properties;
    public Action<string> onConsole;

    public SOLNOTECBaseDevice()
    {
    }

    public string ID { get => _ID; set => _ID = value; }
    public string Name { get => _Name; set => _Name = value; }
    public string URL { get => _URL; set => _URL = value; }
    public bool isAvailable { get => _isAvailable; set => _isAvailable = value; }
    public SOLNOTECDeviceTCPSProperties Properties { get => _Properties; set => _Properties = value; }

    public virtual void Connect()
    {
      onConsole?.Invoke("SOLNOTECBaseDevice.Connect " + Name);

      isAvailable = true;
    } // Connect

    public virtual void Disconnect()
    {
      onConsole?.Invoke("SOLNOTECBaseDevice.Disconnect " + Name);

      isAvailable = false;
    } // Disconnect

    public virtual void Dispose()
    {
      onConsole?.Invoke("SOLNOTECBaseDevice.Dispose " + Name);

      Disconnect();
    } // Dispose
  }
}
