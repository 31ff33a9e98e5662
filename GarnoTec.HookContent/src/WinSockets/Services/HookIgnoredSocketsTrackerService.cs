using System.Collections.Concurrent;

namespace GarnoTec.HookContent.WinSockets.Services;

/// <summary>
/// The hook's own sockets, whose calls go to the real functions unchanged.
/// </summary>
public class HookIgnoredSocketsTrackerService
{
    private readonly ConcurrentDictionary<nint, bool> _ignoredSockets = new();

    public bool ShouldHook(nint socket) => !_ignoredSockets.ContainsKey(socket);

    public void Ignore(nint socket) => _ignoredSockets[socket] = true;
}
