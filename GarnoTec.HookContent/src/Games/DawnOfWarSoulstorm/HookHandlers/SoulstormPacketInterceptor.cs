using Communication.DowPackets;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using Serilog;

namespace GarnoTec.HookContent.Games.DawnOfWarSoulstorm.HookHandlers;

/// <summary>
/// Reads the game's lobby traffic ahead of the other handlers and logs the rooms the player
/// announces and the rooms announced to it. It never changes a call.
/// </summary>
public class SoulstormPacketInterceptor : IRecvFromHookHandler, ISendToHookHandler
{
    public bool Enabled { get; } = true;

    public unsafe Optional<int> PreHook(SendToArgs args)
    {
        if (HostRoomInfo.TryParse(new Span<byte>((byte*)args.Buf, args.Len)) is { } room)
            Log.Information($"Announcing room {room}");
        return Optional<int>.Empty;
    }

    public Optional<int> PostHook(SendToArgs args, int result) => Optional<int>.Empty;

    public unsafe Optional<int> PostHook(RecvFromArgs args, int result)
    {
        if (result > 0 && HostRoomInfo.TryParse(new Span<byte>((byte*)args.Buf, result)) is { } room)
            Log.Information($"Room announced {room}");
        return Optional<int>.Empty;
    }
}
