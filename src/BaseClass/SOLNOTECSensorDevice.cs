namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// A device reporting temperature and humidity; the has* flags say which were reported.
  /// </summary>
  public class SOLNOTECSensorDevice : SOLNOTECBaseDevice
  {
    private bool _hasTemperature;
    private double _temperature;
    private bool _hasHumidity;
    private double _humidity;

    public SOLNOTECSensorDevice()
      : base()
    {
    }

    public bool hasTemperature { get => _hasTemperature; set => _hasTemperature = value; }
    public double temperature { get => _temperature; set => _temperature = value; }
    public bool hasHumidity { get => _hasHumidity; set => _hasHumidity = value; }
    public double humidity { get => _humidity; set => _humidity = value; }
  }
}
