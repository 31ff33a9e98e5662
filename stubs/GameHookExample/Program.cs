// Stand-in for the game's side of the hook, as the game can't run here. It joins the hook's
// services as the hook's entry point does (the detours themselves need Windows and the game) and
// makes the game's calls through the hook's handler engines: a UDP socket bound to the game port,
// getsockname, GetIpAddrTable (the virtual IP from the VLAN keep-alive), then it announces a lobby
// room by broadcast every second and prints the rooms it receives, until it has had one from
// another copy. Last, the random-race overlay on a loading screen's widgets built in memory.
// Start (the stand-in server on 127.0.0.1:5181 first), one copy per player number:
//   dotnet run --project stubs/GameHookExample -- <player number> [VLAN server host:port]
using System.Text;
using Communication;
using Communication.DowPackets;
using GameHookExample;
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.HookedObjects;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.Services;
using GarnoTec.HookContent.WinSockets.Models;
using Microsoft.Extensions.DependencyInjection;
using GarnoTec.Api.VLANServer;

unsafe
{
    var player = int.Parse(args[0]);
    var nick = $"Player {player}";
    var id = new Guid(player, 0, 0, new byte[8]);
    var hwid = new HWID { Ram = id, Disk = [id], Motherboard = id };
    var services = EntryPoint.StartServices(new HookConfig(), () => hwid, new VLANServerUDPConnection(args.Length > 1 ? args[1] : "127.0.0.1:5181"));
    var winsock = new HookedWinsock(services);

    var socket = winsock.Socket.Handle(new SocketArgs { Af = 2, Type = 2, Protocol = 17 });
    var address = new SockAddrIn { Family = 2, Port = ByteHelper.ReverseBytesOrder(6112) };
    winsock.Bind.Handle(new BindArgs { Socket = socket, Name = (nint)(&address), NameLen = sizeof(SockAddrIn) });
    var name = new SockAddrIn();
    var nameLength = sizeof(SockAddrIn);
    winsock.GetSockName.Handle(new GetSockNameArgs { Socket = socket, Name = (nint)(&name), NameLen = &nameLength });
    Console.WriteLine($"socket {socket}, bound to port {ByteHelper.ReverseBytesOrder(name.Port)}");

    uint size = 0;
    var result = winsock.GetIpAddrTable.Handle(new GetIpAddrTableArgs { size = &size });
    Console.WriteLine($"GetIpAddrTable with no room: {result}, asks for {size} bytes");
    var table = new MIB_IPADDRTABLE();
    result = winsock.GetIpAddrTable.Handle(new GetIpAddrTableArgs { IpAddrTable = &table, size = &size });
    Console.WriteLine($"GetIpAddrTable: {result}, {table.numEntries} rows, address {Stringify.IpAddress(table.firstEntry.Addr)}");

    var received = false;
    new Thread(() =>
    {
        var buffer = new byte[1500];
        fixed (byte* data = buffer)
            while (true)
            {
                var from = new SockAddrIn();
                var fromLength = sizeof(SockAddrIn);
                var length = winsock.RecvFrom.Handle(new RecvFromArgs { Socket = socket, Buf = (nint)data, Len = buffer.Length, From = &from, FromLen = &fromLength });
                if (HostRoomInfo.TryParse(buffer.AsSpan(0, Math.Max(length, 0))) is { } room && room.GameName != nick)
                {
                    Console.WriteLine($"received {length} bytes from {Stringify.IpAddress(from.IPAddress.Address)}:{ByteHelper.ReverseBytesOrder(from.Port)}: room {room.GameName} hosted at {Stringify.IpAddress(room.HostIp)}:{room.HostPort}");
                    received = true;
                }
            }
    }) { IsBackground = true }.Start();

    var packet = HostRoomPacket(nick, table.firstEntry.Addr);
    var broadcast = new SockAddrIn { Family = 2, Port = ByteHelper.ReverseBytesOrder(6112), IPAddress = AddressIP4.Broadcast };
    // After the first room from another copy, a few more announcements let that copy see this one.
    for (int i = 0, more = 3; i < 60 && more > 0; i++, more -= received ? 1 : 0)
    {
        fixed (byte* data = packet)
            result = winsock.SendTo.Handle(new SendToArgs { Socket = socket, Buf = (nint)data, Len = packet.Length, To = &broadcast, ToLen = sizeof(SockAddrIn) });
        Console.WriteLine($"sendto broadcast: {result}");
        Thread.Sleep(1000);
    }

    // The loading screen: a player row whose race label reads "Random", padded as the game pads it.
    var nameText = (nick + "\0").ToCharArray();
    var raceText = ("Random" + new string(' ', 15) + "\0").ToCharArray();
    fixed (char* nameTextPtr = nameText, raceTextPtr = raceText)
    {
        var raceWidget = new Widget { Name = "txtPlayerRace0", TextPtr = raceTextPtr };
        Widget.RootWidget = new Widget
        {
            Name = "LoadingScreen",
            Children = [new Widget { Name = "PlayerRow0", Children = [new Widget { Name = "txtPlayerName0", TextPtr = nameTextPtr }, raceWidget] }]
        };
        var randomRaceDisplayer = services.GetRequiredService<RandomRaceDisplayerService>();
        randomRaceDisplayer.LoadingScreenAppeared();
        Console.WriteLine($"race label before: \"{raceWidget.Text}\"");
        randomRaceDisplayer.TestStatsLuaFileClosed(new TestStatsLuaData { Players = [new() { Nick = nick, Race = "chaos_marine_race", Team = 1 }] });
        Console.WriteLine($"race label after:  \"{raceWidget.Text}\"");
    }
}

// A room announcement in the game's layout (see Communication.DowPackets.HostRoomInfo).
static byte[] HostRoomPacket(string gameName, uint hostIp)
{
    var data = new List<byte> { 8, 1, 0, 0, 0, 0, 0 };
    void Int(int value) => data.AddRange(BitConverter.GetBytes(value));
    void Unicode(string text) { Int(text.Length); data.AddRange(Encoding.Unicode.GetBytes(text)); }
    void Ascii(string text) { Int(text.Length); data.AddRange(Encoding.ASCII.GetBytes(text)); }
    data.AddRange(Encoding.ASCII.GetBytes(Guid.NewGuid().ToString()));
    data.Add(0);
    Unicode(gameName);
    Unicode("");
    Int(1);
    Int(2);
    data.AddRange(new byte[9]);
    data.AddRange(BitConverter.GetBytes(hostIp));
    data.AddRange(BitConverter.GetBytes((ushort)6112));
    data.AddRange(new byte[17]);
    Ascii("1.2");
    Ascii("dxp2");
    Unicode("Soulstorm");
    Ascii("1.0");
    Unicode("2p_battle_marshes");
    Int(0);
    Int(0);
    return data.ToArray();
}
