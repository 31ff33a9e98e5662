/*
 * Registers an always-enabled select handler whose PostHook returns an empty Optional on every
 * call, so it supplies no result of its own after select runs.
 */
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using GarnoTec.HookContent.WinSockets.Services;

namespace GarnoTec.HookContent.WinSockets.HookHandlers;

public class SelectHookHandler : ISelectHookHandler
{
    private readonly SocketService _socketService;
    private readonly HookIgnoredSocketsTrackerService _hookIgnoredSocketsTracker;

    public bool Enabled { get; } = true;

    public SelectHookHandler(SocketService socketService, HookIgnoredSocketsTrackerService hookIgnoredSocketsTracker)
    {
        _socketService = socketService;
        _hookIgnoredSocketsTracker = hookIgnoredSocketsTracker;
    }

    public Optional<int> PostHook(SelectArgs args, int result)
    {
        return Optional<int>.Empty;
    }
}
