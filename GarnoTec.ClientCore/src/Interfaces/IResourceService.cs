namespace GarnoTec.ClientCore.Interfaces;

/// <summary>
/// The UI's localized strings, icons and sounds, by key.
/// </summary>
public interface IResourceService
{
    T Get<T>(string key);
    string GetString(string key);
    Stream GetResourceStream(string key);
}
