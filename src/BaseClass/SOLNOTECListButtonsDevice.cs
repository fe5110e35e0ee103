namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// A device driven from a list of buttons; a subclass overrides setPress to act on a press.
  /// </summary>
  public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
  {
    public SOLNOTECListButtonsDevice()
      : base()
    {
    }

    /// <summary>
    /// Does nothing here; values are the pressed button's configured fields.
    /// </summary>
    public virtual void setPress(int index, string[] values)
    {
      onConsole?.Invoke("SOLNOTECListButtonsDevice.setPress " + index);
    } // setPress
  }
}
