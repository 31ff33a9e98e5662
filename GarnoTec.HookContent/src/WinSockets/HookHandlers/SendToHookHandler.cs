/*
 * Diverts outgoing datagrams from hooked sockets into a FakeSocket, fetched from or added to
 * SocketService, which forwards buffer, destination address and port while the hook client
 * connection is up. Sockets the ignore tracker excludes, and broadcasts whose payload is the
 * two-byte pattern checked below, get an empty Optional instead.
 */
using System;
using System.Runtime.CompilerServices;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using GarnoTec.HookContent.WinSockets.Services;
using Communication;
using GarnoTec.HookContent.Services;
using Serilog;

namespace GarnoTec.HookContent.WinSockets.HookHandlers;

public class SendToHookHandler : ISendToHookHandler
{
    private readonly SocketService _socketService;
    private readonly HookIgnoredSocketsTrackerService _hookIgnoredSocketsTracker;
    private readonly HookClientConnectionHostedService _hookClientConnectionHostedService;

    public bool Enabled { get; } = true;
    

    public SendToHookHandler(SocketService socketService, HookIgnoredSocketsTrackerService hookIgnoredSocketsTracker, HookClientConnectionHostedService hookClientConnectionHostedService)
    {
        _socketService = socketService;
        _hookIgnoredSocketsTracker = hookIgnoredSocketsTracker;
        _hookClientConnectionHostedService = hookClientConnectionHostedService;
    }

    public unsafe Optional<int> PreHook(SendToArgs args)
    {
        Span<byte> content = new Span<byte>((byte*)args.Buf, args.Len);

        // && binds tighter than ||, so this declines when the socket isn't hooked, or when the
        // target is broadcast and the payload is the filtered pattern.
        if (!_hookIgnoredSocketsTracker.ShouldHook(args.Socket) || (*args.To).IPAddress == AddressIP4.Broadcast && !ShouldSendBroadcastOut(content))
            return Optional<int>.Empty;
        
        var fakeSocket = _socketService.TryGetOrAdd(args.Socket);
        // Reinterprets the address bits as a uint with no byte swap, unlike the port below.
        var ipAddress = Unsafe.As<AddressIP4, uint>(ref (*args.To).IPAddress);
        

        if(_hookClientConnectionHostedService.IsConnected)
            fakeSocket.SendTo(ipAddress, ByteHelper.ReverseBytesOrder((*args.To).Port), args.Buf, args.Len);

        // Reports every byte as sent, even when the client is disconnected and nothing was
        // forwarded.
        return args.Len;
    }

    /// <summary>
    /// Returns false only for exactly two bytes, 7 then 1; a payload of 7 then 2, or any three-byte
    /// payload, returns true.
    /// </summary>
    private bool ShouldSendBroadcastOut(Span<byte> content)
    {
        //Ignore packets for traffic detector service
        return content.Length != 2 || content[0] != 7 || (content[1] != 1);
    }

    public Optional<int> PostHook(SendToArgs args, int result)
    {
        return Optional<int>.Empty;
    }
}
