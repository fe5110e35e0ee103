namespace SOLNOTEC.BaseClass
{
  /// <summary>
  /// The outcome of an action: err with errText on failure, else data as its feedback.
  /// </summary>
  public class EndResult
  {
    private bool _err;
    private string _errText;
    private string _data;

    public EndResult()
    {
    }

    public bool err { get => _err; set => _err = value; }
    public string errText { get => _errText; set => _errText = value; }
    public string data { get => _data; set => _data = value; }
  }
}
