/*
 * Replaces creation of IPv4 UDP datagram sockets with a FakeSocket from SocketService and returns
 * its SocketId as the socket handle. Every request is logged, and any other family, type or
 * protocol gets an empty Optional.
 */
using System.Net.Sockets;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using GarnoTec.HookContent.WinSockets.Services;
using Serilog;

namespace GarnoTec.HookContent.WinSockets.HookHandlers;

internal class SocketHookHandler : ISocketHookHandler
{
    private readonly SocketService _socketService;

    public bool Enabled { get; } = true;

    public SocketHookHandler(SocketService socketService)
    {
        _socketService = socketService;
    }


    public Optional<nint> PreHook(SocketArgs args)
    {
        Log.Information($"Intercepted socket creation: af:{args.Af}  type:{args.Type}  protocol:{args.Protocol}");
        // All three values must match; an IPv4 TCP stream request, for example, gets the empty
        // Optional.
        if (args.Af != (int)AddressFamily.InterNetwork || args.Type != (int)SocketType.Dgram || args.Protocol != (int)ProtocolType.Udp)
        {
            return Optional<nint>.Empty;
        }

        nint socketId = _socketService.CreateSocket().SocketId;
        Log.Information($"socketId:{socketId}");
        return socketId;
    }

    public Optional<nint> PostHook(SocketArgs args, nint result)
    {
        return Optional<nint>.Empty;
    }
}
