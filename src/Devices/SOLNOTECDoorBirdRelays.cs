/*
 * Presents the station's relays as a list of buttons. pulse looks a relay up by id, and setPress
 * reads the id from the pressed button's values; both hand the id to the owning SOLNOTECDoorBird's
 * pulseRelay, which sends the request.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
  /// <summary>
  /// Button list for the station's relays; each press is handed back to the owning
  /// SOLNOTECDoorBird.
  /// </summary>
  public class SOLNOTECDoorBirdRelays : SOLNOTECListButtonsDevice
  {
    /// <summary>
    /// Set once in the constructor; every pulse goes through this owner, so it must not be null.
    /// </summary>
    private readonly SOLNOTECDoorBird doorBird; // used for parrenting all actions

    /// <summary>
    /// Index into the values array of setPress at which the relay id is read.
    /// </summary>
    public const int cRelay = 2;

    private List<SOLNOTECDoorBirdRelay> _relays = new List<SOLNOTECDoorBirdRelay>();

    public SOLNOTECDoorBirdRelays(SOLNOTECDoorBird doorBird)
    {
      this.doorBird = doorBird;
    }

    public List<SOLNOTECDoorBirdRelay> Relays { get => _relays; private set => _relays = value; }

    public SOLNOTECDoorBirdRelay Find(string relay)
    {
      onConsole?.Invoke("SOLNOTECDoorBirdRelays.Find " + relay + "/");

      // Returns the first relay whose id matches exactly, with case counted, or null when none
      // matches.
      return Relays.Find(S => S.relay == relay);
    } // Find

    public bool pulse(string relay)
    {
      onConsole?.Invoke("SOLNOTECDoorBirdRelays.pulse " + relay + "/");

      var item = Find(relay);
      if (item == null)
      {
        onConsole?.Invoke("SOLNOTECDoorBirdRelays.pulse FOUND NULL " + relay + "/");
        return false;
      }

      return doorBird.pulseRelay(item.relay);
    } // pulse

    public override void setPress(int index, string[] values)
    {
      onConsole?.Invoke(String.Format("SOLNOTECDoorBirdRelays.Press: {1}/", "SOLNOTECDoorBirdRelays", index));

      // Null values, or fewer than three entries, give an empty id; for example, values { "a",
      // "b", " 1 " } give "1".
      string relay = (values != null && values.Length > cRelay ? (values[cRelay] ?? String.Empty) : String.Empty).Trim();
      // Queued on the thread pool so setPress returns without waiting for the HTTP request; the
      // result is discarded, and an empty id makes pulseRelay return false.
      ThreadPool.QueueUserWorkItem(S => doorBird.pulseRelay(relay));
    } // setPress
  } // SOLNOTECDoorBirdRelays
}
