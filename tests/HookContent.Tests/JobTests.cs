/*
 * Drives two hooked game clients from the shared VLAN fixture through the Winsock hook handlers
 * the way a game would: bind a UDP socket, read its name, broadcast, receive and answer, and read
 * the adapter table. It then gives the race overlay a widget tree and a stats record. Sockets are
 * created, bound and used only through the handlers, so each step passes through the hook's own
 * code. Widget.RootWidget is static, so the overlay test sets its tree just before calling the
 * service.
 */
using GameHookExample;
using GarnoTec.Api.VLANServer;
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.HookedObjects;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.Services;
using GarnoTec.HookContent.WinSockets.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static HookContent.Tests.VlanFixture;

namespace HookContent.Tests;

/// <summary>
/// The hook's jobs: the game's UDP sockets on the virtual LAN, its adapter address, the race overlay.
/// </summary>
[Collection("vlan")]
public unsafe class JobTests(VlanFixture vlan)
{
    /// <summary>
    /// Creates an IPv4 datagram socket with protocol 17 (UDP) and binds it to the given port on the
    /// default address. The pointer to the local address is only used during the Bind call.
    /// </summary>
    public static nint Bound(HookedWinsock winsock, ushort port)
    {
        var socket = winsock.Socket.Handle(new SocketArgs { Af = 2, Type = 2, Protocol = 17 });
        var address = Address(default, port);
        winsock.Bind.Handle(new BindArgs { Socket = socket, Name = (nint)(&address), NameLen = sizeof(SockAddrIn) });
        return socket;
    }

    public static int SendTo(HookedWinsock winsock, nint socket, byte[] data, SockAddrIn to)
    {
        // The data array is pinned so the buffer address given to the handler stays valid while it
        // sends; the return is the byte count the handler reports.
        fixed (byte* buffer = data)
            return winsock.SendTo.Handle(new SendToArgs { Socket = socket, Buf = (nint)buffer, Len = data.Length, To = &to, ToLen = sizeof(SockAddrIn) });
    }

    private static (byte[] Data, SockAddrIn From) RecvFrom(HookedWinsock winsock, nint socket)
    {
        // The receive handler blocks until a packet arrives, so it runs on a worker task and the
        // test fails after ten seconds instead of hanging.
        var received = Task.Run(() =>
        {
            var buffer = new byte[1500];
            var from = new SockAddrIn();
            var fromLength = sizeof(SockAddrIn);
            fixed (byte* data = buffer)
                return (buffer[..winsock.RecvFrom.Handle(new RecvFromArgs { Socket = socket, Buf = (nint)data, Len = buffer.Length, From = &from, FromLen = &fromLength })], from);
        });
        Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "Nothing received");
        return received.Result;
    }

    [Fact]
    public void BroadcastOfOneGameArrivesAtTheOtherOverTheVlanAndTheAnswerComesBack()
    {
        var (a, b) = (vlan.Players[0].Winsock, vlan.Players[1].Winsock);
        var (socketA, socketB) = (Bound(a, 6112), Bound(b, 6112));
        var name = new SockAddrIn();
        var nameLength = sizeof(SockAddrIn);
        a.GetSockName.Handle(new GetSockNameArgs { Socket = socketA, Name = (nint)(&name), NameLen = &nameLength });
        // GetSockName gives the port in network byte order, hence the reversal before comparing
        // with 6112.
        Assert.Equal(6112, ByteHelper.ReverseBytesOrder(name.Port));

        byte[] lobbyPacket = [8, 1, 2, 3, 4];
        // The send reports all 5 bytes even though the target is the broadcast address, and the
        // second client receives them unchanged.
        Assert.Equal(5, SendTo(a, socketA, lobbyPacket, Address(AddressIP4.Broadcast, 6112)));
        var (data, from) = RecvFrom(b, socketB);
        Assert.Equal(lobbyPacket, data);

        // Replying to the address the broadcast came from checks that the answer is routed back to
        // the first client's socket.
        SendTo(b, socketB, [9, 1], from);
        Assert.Equal([9, 1], RecvFrom(a, socketA).Data);
    }

    [Fact]
    public void GetIpAddrTableShowsTheVirtualIpFromTheKeepAlive()
    {
        var (services, winsock) = vlan.Players[1];
        // A 100-byte size is enough here, so the call fills the table and returns 0.
        var size = 100u;
        var table = new MIB_IPADDRTABLE();

        Assert.Equal(0, winsock.GetIpAddrTable.Handle(new GetIpAddrTableArgs { IpAddrTable = &table, size = &size }));
        var virtualIp = services.GetRequiredService<VlanServerConnectionStatus>().VirtualIp;
        // The virtual IP comes from the connection status set up by the keep-alive; its lowest
        // byte must be 7, and the table lists it in both entries, with indices 1 and 2.
        Assert.Equal(7u, virtualIp & 0xFF);
        Assert.Equal((2u, virtualIp, 1u, 65535u), (table.numEntries, table.firstEntry.Addr, table.firstEntry.Index, table.firstEntry.Mask));
        Assert.Equal((virtualIp, 2u), (table.secondEntry.Addr, table.secondEntry.Index));
    }

    [Fact]
    public void OverlayWritesThePlayersRaceOverTheRandomLabel()
    {
        // The race label is "Random" plus 15 spaces, 21 characters in all. "Space Marine" has 12,
        // so the overlay pads it with 9 spaces to keep the label's length.
        var race = Label("txtPlayerRace1", "Random" + new string(' ', 15));
        Widget.RootWidget = new Widget { Name = "root", Children = [new Widget { Name = "row", Children = [Label("txtPlayerName1", "Gabriel"), race] }] };
        var overlay = vlan.Players[0].Services.GetRequiredService<RandomRaceDisplayerService>();

        // The loading screen is signalled first, then the stats arrive with a nick that matches
        // the name label in the same row.
        overlay.LoadingScreenAppeared();
        overlay.TestStatsLuaFileClosed(new TestStatsLuaData { Players = [new() { Nick = "Gabriel", Race = "space_marine_race" }] });

        Assert.Equal("Space Marine" + new string(' ', 9), race.Text);
    }
}
