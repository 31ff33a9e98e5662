using System.Collections.Concurrent;
using System.Diagnostics;
using Communication;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Services;

/// <summary>
/// Process lists by name, asked from the system again only when the cached one is older than the
/// caller allows, so the many loops looking for the game share one query.
/// </summary>
public class ProcessQueryCacheService
{
    public static readonly ProcessQueryCacheService Instance = new();

    private readonly ConcurrentDictionary<string, ProcessNameCacheModel> _cache = new();

    public Process[] GetProcesses(string name, int maxAgeMs = 1000)
    {
        var entry = _cache.GetOrAdd(name, _ => new ProcessNameCacheModel { Locker = new object() });
        lock (entry.Locker)
        {
            var now = TimerProvider.Timer.ElapsedMilliseconds;
            if (entry.ResultCache == null || now - entry.LastQueryTime > maxAgeMs)
            {
                entry.ResultCache = Process.GetProcessesByName(name);
                entry.LastQueryTime = now;
            }
            return entry.ResultCache;
        }
    }
}
