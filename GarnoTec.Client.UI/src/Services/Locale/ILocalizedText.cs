/*
 * A text looked up by key whose value can take format arguments.
 */
namespace GarnoTec.Client.UI.Services.Locale;

public interface ILocalizedText
{
    string Key { get; }
    string Value { get; }
    void SetFormatArgs(params object[] args);
}
