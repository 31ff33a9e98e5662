using GarnoTec.ClientCore.Interfaces;

namespace GarnoTec.Client.UI.Services;

/// <summary>
/// For the console mode: there are no resources, so every lookup gives null.
/// </summary>
public sealed class ResourceServiceNoOp : IResourceService
{
    public T Get<T>(string key) => default;
    public string GetString(string key) => null;
    public Stream GetResourceStream(string name) => null;
}
