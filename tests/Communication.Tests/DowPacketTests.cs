/*
 * Builds a host-room announcement byte by byte and checks that HostRoomInfo.TryParse reads every
 * field back, or returns null for malformed input. HostRoomPacket writes the fields in the order
 * the parser reads them, so each assertion pairs one written value with one property.
 */
using System.Text;
using Communication.DowPackets;
using Xunit;

namespace Communication.Tests;

public class DowPacketTests
{
    private static readonly Guid s_uid = Guid.NewGuid();

    /// <summary>
    /// Integers go through BitConverter in machine byte order. Unicode strings are a character
    /// count followed by UTF-16 bytes, so "Room" takes 4 plus 8 bytes. ASCII strings are a count
    /// followed by one byte per character.
    /// </summary>
    private static byte[] HostRoomPacket(string gameName = "Room")
    {
        // The first byte is the packet type; the rejection test sets it to 7 to get a packet the
        // parser refuses.
        var data = new List<byte> { 8, 1, 0, 0, 0, 0, 0 };
        void Int(int value) => data.AddRange(BitConverter.GetBytes(value));
        void Unicode(string text) { Int(text.Length); data.AddRange(Encoding.Unicode.GetBytes(text)); }
        void Ascii(string text) { Int(text.Length); data.AddRange(Encoding.ASCII.GetBytes(text)); }
        // The room id is sent as its text form, ended by a zero byte.
        data.AddRange(Encoding.ASCII.GetBytes(s_uid.ToString()));
        data.Add(0);
        Unicode(gameName);
        Unicode("");
        Int(2);
        Int(8);
        data.AddRange(new byte[9]);
        data.AddRange(BitConverter.GetBytes(0x0100007Fu));
        data.AddRange(BitConverter.GetBytes((ushort)6112));
        data.AddRange(new byte[17]);
        Ascii("1.2");
        Ascii("dxp2");
        Unicode("Engine");
        Ascii("1.0");
        Unicode("2p_battle_marshes");
        Int(1);
        Int(0);
        return data.ToArray();
    }

    [Fact]
    public void HostRoomInfoReadsEveryField()
    {
        var room = HostRoomInfo.TryParse(HostRoomPacket());

        Assert.NotNull(room);
        Assert.Equal(s_uid, room.Uid);
        Assert.Equal(("Room", "", 2, 8), (room.GameName, room.Password, room.PlayersInGame, room.TotalSlots));
        Assert.Equal((0x0100007Fu, (ushort)6112), (room.HostIp, room.HostPort));
        Assert.Equal(("1.2", "dxp2", "Engine", "1.0", "2p_battle_marshes"), (room.Version, room.Mod, room.Engine, room.EngineVersion, room.Map));
        Assert.Equal((1, 0), (room.TotalObservers, room.ObserversInGame));
        Assert.Contains("IPEP:127.0.0.1:6112", room.ToString());
    }

    [Fact]
    public void HostRoomInfoRejectsOtherPacketsTruncationAndOverlongNames()
    {
        var packet = HostRoomPacket();
        // Dropping only the final byte already makes parsing fail, so the parser needs every byte
        // through the last observer count.
        Assert.Null(HostRoomInfo.TryParse(packet.AsSpan(0, packet.Length - 1).ToArray()));
        packet[0] = 7;
        Assert.Null(HostRoomInfo.TryParse(packet));
        // A 65-character game name is long enough to be refused even though the rest of the packet
        // is well formed.
        Assert.Null(HostRoomInfo.TryParse(HostRoomPacket(new string('x', 65))));
        Assert.Null(HostRoomInfo.TryParse(new byte[] { 7, 1 }));
    }
}
