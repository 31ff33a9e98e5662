using Avalonia;
using Avalonia.Platform;
using Avalonia.Threading;
using GarnoTec.ClientCore.Interfaces;

namespace GarnoTec.Client.UI.Services;

/// <summary>
/// Looks resources up in the application's resources for the current theme; null (default) when a
/// key is missing. Safe to call from any thread.
/// </summary>
public sealed class ResourceService : IResourceService
{
    public T Get<T>(string key)
    {
        object Find() => Application.Current!.TryGetResource(key, Application.Current.ActualThemeVariant, out var value) ? value : null;
        return (Dispatcher.UIThread.CheckAccess() ? Find() : Dispatcher.UIThread.Invoke(Find)) is T found ? found : default;
    }

    public string GetString(string key) => Get<string>(key);

    /// <summary>
    /// The sound with the given name, from Assets/Sounds.
    /// </summary>
    public Stream GetResourceStream(string name)
        => AssetLoader.Open(new Uri($"avares://{Constants.CurrentAssemblyName}/Assets/Sounds/{name}.ogg"));
}
