/*
 * For sockets tracked by SocketService, writes the port that BindHookHandler stored into the
 * caller's address in network byte order and returns 0; other sockets get an empty Optional.
 */
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using GarnoTec.HookContent.WinSockets.Services;

namespace GarnoTec.HookContent.WinSockets.HookHandlers;

internal class GetSockNameHookHandler : IGetSockNameHookHandler
{
    private readonly SocketService _socketService;

    public bool Enabled { get; } = true;

    public GetSockNameHookHandler(SocketService socketService)
    {
        _socketService = socketService;
    }

    /// <summary>
    /// Only the Port field of args.Name is written; the rest of that buffer stays as the caller
    /// left it.
    /// </summary>
    public unsafe Optional<int> PreHook(GetSockNameArgs args)
    {
        var success = _socketService.TryGet(args.Socket, out FakeSocket fakeSocket);
        if (!success)
            return Optional<int>.Empty;

        ((SockAddrIn*)args.Name)->Port = ByteHelper.ReverseBytesOrder(fakeSocket.Port);
        
        return 0;
    }

    public Optional<int> PostHook(GetSockNameArgs args, int result)
    {
        return Optional<int>.Empty;
    }
}
