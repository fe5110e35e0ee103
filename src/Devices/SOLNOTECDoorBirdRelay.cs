/*
 * Holds one relay id from the station, with ToString wrapping it for log output.
 */
namespace SOLNOTEC.Devices
{
  public class SOLNOTECDoorBirdRelay
  {
    private string _relay;

    public SOLNOTECDoorBirdRelay()
    {
    }

    public string relay { get => _relay; set => _relay = value; }

    public override string ToString()
    {
      return "[DoorBird Relay:" + relay + "/";
    }
  }
}
