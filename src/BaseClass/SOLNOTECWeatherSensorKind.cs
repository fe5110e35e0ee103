namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// What a weather station sensor measures.
  /// </summary>
  public enum SOLNOTECWeatherSensorKind
  {
    Unknown,
    Temperature,
    Rain,
    Soil,
    Leaf,
  }
}
