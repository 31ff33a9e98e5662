using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Services;

/// <summary>
/// Asks the inner provider once; every later call gets the same hardware id.
/// </summary>
public class CacheHwidProvider : IHwidProvider
{
    private readonly Lazy<RawHwid> _hwid;

    public CacheHwidProvider(IHwidProvider inner)
    {
        _hwid = new Lazy<RawHwid>(inner.GenerateHwid);
    }

    public RawHwid GenerateHwid() => _hwid.Value;
}
