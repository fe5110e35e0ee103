namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// The scale a position is given in.
  /// </summary>
  public class SOLNOTECScale
  {
    public SOLNOTECScale()
    {
    }
  }
}
