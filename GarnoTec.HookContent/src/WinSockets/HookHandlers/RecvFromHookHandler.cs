/*
 * Registers an always-enabled recvfrom handler whose PostHook returns an empty Optional on every
 * call, so it supplies no result of its own after recvfrom runs.
 */
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using GarnoTec.HookContent.WinSockets.Services;

namespace GarnoTec.HookContent.WinSockets.HookHandlers;

public class RecvFromHookHandler : IRecvFromHookHandler
{
    private readonly SocketService _socketService;
    private readonly HookIgnoredSocketsTrackerService _hookIgnoredSocketsTracker;

    public bool Enabled { get; } = true;

    public RecvFromHookHandler(SocketService socketService, HookIgnoredSocketsTrackerService hookIgnoredSocketsTracker)
    {
        _socketService = socketService;
        _hookIgnoredSocketsTracker = hookIgnoredSocketsTracker;
    }

    public Optional<int> PostHook(RecvFromArgs args, int result)
    {
        return Optional<int>.Empty;
    }
}
