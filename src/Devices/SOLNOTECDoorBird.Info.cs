using System;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
  public partial class SOLNOTECDoorBird
  {
    /// <summary>
    /// Reads info.cgi into Relays and Build; false when the station refuses or answers nothing
    /// usable.
    /// </summary>
    private bool getInfo()
    {
      onConsole?.Invoke("SOLNOTECDoorBird.getInfo");

      DoorBirdInfo info;
      lock (_httpLock)
        info = _http.getJSON<DoorBirdInfo>("/bha-api/info.cgi", cCheckSeconds);

      DoorBirdVersion version = info?.BHA?.VERSION?.Find(S => S.RELAYS != null);
      if (version == null)
        return false;

      var relays = new SOLNOTECDoorBirdRelays(this) { ID = _host, Name = "DoorBird " + _host, onConsole = onConsole, isAvailable = true };
      foreach (string relay in version.RELAYS)
        relays.Relays.Add(new SOLNOTECDoorBirdRelay { relay = relay });
      Relays = relays;
      Build = version.BUILD_NUMBER ?? String.Empty;
      return true;
    } // getInfo

    /// <summary>
    /// Pulses one of the station's relays by its id; feedback on success, else the error.
    /// </summary>
    public EndResult bell(string relay)
    {
      onConsole?.Invoke("SOLNOTECDoorBird.bell " + relay + "/");

      if (Relays != null && Relays.pulse(relay))
        return new EndResult { data = String.Format("Relay {0} pulsed", relay) };
      return new EndResult { err = true, errText = String.Format("Relay {0} could not be pulsed", relay) };
    } // bell
  }
}
