namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// Base of devices that open, close and stop, such as shades.
  /// </summary>
  public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECBaseDevice
  {
    public SOLNOTECBaseDeviceOpenCloseStop()
      : base()
    {
    }
  }
}
