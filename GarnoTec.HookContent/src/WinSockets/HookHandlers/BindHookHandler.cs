/*
 * Records the port an application binds to on a socket tracked by SocketService, so getsockname
 * can report it later; untracked sockets get an empty Optional.
 */
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using GarnoTec.HookContent.WinSockets.Services;

namespace GarnoTec.HookContent.WinSockets.HookHandlers;

internal class BindHookHandler : IBindHookHandler
{
    private readonly SocketService _socketService;

    public bool Enabled { get; } = true;

    public BindHookHandler(SocketService socketService)
    {
        _socketService = socketService;
    }

    /// <summary>
    /// Casts args.Name to SockAddrIn without checking family or length; the port is reversed out of
    /// network byte order before it is stored.
    /// </summary>
    public unsafe Optional<int> PreHook(BindArgs args)
    {
        var success = _socketService.TryGet(args.Socket, out FakeSocket fakeSocket);
        if (!success)
            return Optional<int>.Empty;

        //Keep track of last assigned port
        fakeSocket!.Port = ByteHelper.ReverseBytesOrder(((SockAddrIn*)args.Name)->Port);

        return 0;
    }

    public Optional<int> PostHook(BindArgs args, int result)
    {
        return Optional<int>.Empty;
    }
}
