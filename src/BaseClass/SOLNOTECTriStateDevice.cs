/*
 * Holds the state of a device that opens, closes and stops, with optional position and tilt values
 * plus flags saying which of them the device supports. The properties only read and write their
 * backing fields, with no range checks, and every command method is virtual and empty, so a call
 * does nothing unless a subclass overrides it.
 */
namespace SOLNOTEC.BaseClass
{
  public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
  {
    private double _position;
    private SOLNOTECScale _positionScale = new SOLNOTECScale();
    private bool _hasPosition;
    private bool _hasTilt;
    private double _tilt;
    private bool _hasOpenTilt;
    private bool _hasCloseTilt;

    public SOLNOTECTriStateDevice()
      : base()
    {
    }

    public double position { get => _position; set => _position = value; }
    public SOLNOTECScale positionScale { get => _positionScale; set => _positionScale = value; }
    public bool hasPosition { get => _hasPosition; set => _hasPosition = value; }
    public bool hasTilt { get => _hasTilt; set => _hasTilt = value; }
    public double tilt { get => _tilt; set => _tilt = value; }
    public bool hasOpenTilt { get => _hasOpenTilt; set => _hasOpenTilt = value; }
    public bool hasCloseTilt { get => _hasCloseTilt; set => _hasCloseTilt = value; }

    public virtual void setOpen()
    {
    }

    public virtual void setClose()
    {
    }

    public virtual void setStop()
    {
    }

    /// <summary>
    /// The base version neither stores the value in position nor checks its range; a subclass that
    /// overrides it has to do both.
    /// </summary>
    public virtual void setPosition(double value)
    {
    }

    public virtual void setTiltOpen()
    {
    }

    public virtual void setTiltClose()
    {
    }

    public virtual void setTiltPosition(double value)
    {
    }
  }
}
