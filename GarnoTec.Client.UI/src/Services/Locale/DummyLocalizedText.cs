namespace GarnoTec.Client.UI.Services.Locale;

public sealed class DummyLocalizedText : ILocalizedText
{
    public string Key {get;}
    public string Value {get;}

    /// <summary>
    /// The text is both key and value, and format arguments are ignored.
    /// </summary>
    public DummyLocalizedText(string text)
    {
        Key = Value = text;
    }

    public void SetFormatArgs(params object[] args) { }

    public override string ToString() => Value;
}
