using GarnoTec.ClientCore.Models;
using Serilog;

namespace GarnoTec.ClientCore.Services;

/// <summary>
/// Asks every provider in turn and takes each part from the first one that gave it, so a source
/// that fails or is missing on this machine is made up for by the next.
/// </summary>
public class AggregatorHwidProvider : IHwidProvider
{
    private readonly IHwidProvider[] _providers;

    public AggregatorHwidProvider(params IHwidProvider[] providers)
    {
        _providers = providers;
    }

    public RawHwid GenerateHwid()
    {
        var results = new List<RawHwid>();
        foreach (var provider in _providers)
        {
            try
            {
                results.Add(provider.GenerateHwid());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Hardware id provider {Provider} failed", provider.GetType().Name);
            }
        }
        if (results.Count == 0)
            throw new InvalidOperationException("No hardware id provider worked on this machine");

        string First(Func<RawHwid, string> part) => results.Select(part).FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? "";
        return new RawHwid
        {
            CpuIdentifier = First(x => x.CpuIdentifier),
            ProductIdentifier = First(x => x.ProductIdentifier),
            HddIdentifier = results.Select(x => x.HddIdentifier).FirstOrDefault(x => x is { Length: > 0 }) ?? [],
            BiosIdentifier = First(x => x.BiosIdentifier)
        };
    }
}
