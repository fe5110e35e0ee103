using System;

namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// Callbacks a device client raises to its owner; each may be left null.
  /// </summary>
  public class SOLNOTECBaseActions : IDisposable
  {
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    public Action onInvalidIP;
    public Action onInvalidLogin;
    public Action onBegin;
    public Action onEnd;
    /// <summary>
    /// Raised with the device once it is linked, and on each change of its availability.
    /// </summary>
    public Action<SOLNOTECBaseDevice> onAdd;
    public Action<SOLNOTECBaseDevice> onUpdate;
    public Action<string> onError;

    public SOLNOTECBaseActions()
    {
    }

    public virtual void Dispose()
    {
      onConsole?.Invoke("SOLNOTECBaseActions.Dispose");
    } // Dispose
  }
}
