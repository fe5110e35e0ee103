/*
 * Defines the JSON shapes that Newtonsoft deserializes from DoorBird HTTP API responses, each
 * wrapped in a top-level "BHA" object. DoorBirdInfo matches the info.cgi reply, which
 * SOLNOTECDoorBird requests when polling, and DoorBirdStatus matches the open-door.cgi reply,
 * which carries only a return code. The JsonProperty attributes tie each property to its
 * upper-case key, so renaming a property does not change the mapping.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
  public class DoorBirdInfo
  {
    /// <summary>
    /// Stays null when the reply has no "BHA" key, so callers must check it before reading
    /// RETURNCODE or VERSION.
    /// </summary>
    private DoorBirdInfoBHA _BHA;

    public DoorBirdInfo()
    {
    }

    [JsonProperty("BHA")]
    public DoorBirdInfoBHA BHA { get => _BHA; set => _BHA = value; }
  }

  public class DoorBirdInfoBHA
  {
    private string _RETURNCODE;
    /// <summary>
    /// Null, not empty, when "VERSION" is missing from the reply.
    /// </summary>
    private List<DoorBirdVersion> _VERSION;

    public DoorBirdInfoBHA()
    {
    }

    [JsonProperty("RETURNCODE")]
    public string RETURNCODE { get => _RETURNCODE; set => _RETURNCODE = value; }
    [JsonProperty("VERSION")]
    public List<DoorBirdVersion> VERSION { get => _VERSION; set => _VERSION = value; }
  }

  public class DoorBirdStatus
  {
    private DoorBirdStatusBHA _BHA;

    public DoorBirdStatus()
    {
    }

    [JsonProperty("BHA")]
    public DoorBirdStatusBHA BHA { get => _BHA; set => _BHA = value; }
  }

  public class DoorBirdStatusBHA
  {
    private string _RETURNCODE;

    public DoorBirdStatusBHA()
    {
    }

    [JsonProperty("RETURNCODE")]
    public string RETURNCODE { get => _RETURNCODE; set => _RETURNCODE = value; }
  }

  /// <summary>
  /// One item of info.cgi's VERSION list: the station's build and the ids of its relays.
  /// </summary>
  public class DoorBirdVersion
  {
    private string _BUILD_NUMBER;
    private List<string> _RELAYS;

    public DoorBirdVersion()
    {
    }

    [JsonProperty("BUILD_NUMBER")]
    public string BUILD_NUMBER { get => _BUILD_NUMBER; set => _BUILD_NUMBER = value; }
    [JsonProperty("RELAYS")]
    public List<string> RELAYS { get => _RELAYS; set => _RELAYS = value; }
  }
}
