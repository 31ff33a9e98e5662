/*
 * Round-trips VLAN packets and other messages through Serializer and checks that the bytes give
 * back exactly what went in. This covers the leading type byte, array segments, nested arrays,
 * null fields and the difference between null and empty segments.
 */
using Communication;
using Communication.VlanApi;
using Xunit;

namespace Communication.Tests;

public class SerializerTests
{
    [Fact]
    public void VlanDataPacketRoundTripsAfterItsDiscriminator()
    {
        var payload = new byte[] { 9, 8, 7, 6, 5 };
        // Only the three bytes the segment covers (offset 1, count 3) are serialized, so 9 and 5
        // must not come back.
        var packet = new UdpPacketToServerData { DestIp = 0xFFFFFFFF, DestPort = 6112, SrcPort = 6113, Data = new ArraySegment<byte>(payload, 1, 3) };
        var buffer = new byte[1];
        buffer[0] = PacketDiscriminator.Get(packet.GetType());
        // The buffer starts one byte long, holding only the discriminator. Serialize writes from
        // offset 1, enlarges the buffer through the ref parameter and returns the number of bytes
        // it wrote.
        var length = Serializer.Serialize(packet, ref buffer, 1);

        Assert.Equal(typeof(UdpPacketToServerData), PacketDiscriminator.Get(buffer[0]));
        var offset = 1;
        var read = Serializer.Deserialize<UdpPacketToServerData>(buffer, ref offset);
        // Deserialize moves offset past what it read, so offset must end at 1 plus the written
        // length.
        Assert.Equal(1 + length, offset);
        Assert.Equal((0xFFFFFFFFu, (ushort)6112, (ushort)6113), (read.DestIp, read.DestPort, read.SrcPort));
        Assert.Equal(new byte[] { 8, 7, 6 }, read.Data.ToArray());
    }

    [Fact]
    public void StorageRequestBodyRoundTrips()
    {
        // The empty inner array checks that a zero-length hash survives between non-empty ones.
        byte[][] hashes = [[1, 2, 3], [], [255]];

        Assert.Equal(hashes, Serializer.Deserialize<byte[][]>(Serializer.Serialize(hashes)));
    }

    [Fact]
    public void KeepAliveKeepsTheHwidDisksAndTellsNullSegmentsFromEmptyOnes()
    {
        // HWID equality has to cover the Disk array, so two disks are used rather than one.
        var hwid = new HWID { Ram = Guid.NewGuid(), Motherboard = Guid.NewGuid(), Disk = [Guid.NewGuid(), Guid.NewGuid()] };
        var keepAlive = Serializer.Deserialize<UdpPacketToServerKeepAlive>(
            Serializer.Serialize(new UdpPacketToServerKeepAlive { Identification = 42, Hwid = hwid }));
        Assert.Equal(42, keepAlive.Identification);
        Assert.Equal(hwid, keepAlive.Hwid);

        var answer = Serializer.Deserialize<UdpPacketFromServerKeepAlive>(Serializer.Serialize(new UdpPacketFromServerKeepAlive { Ip = 7, AccountId = null }));
        Assert.Null(answer.AccountId);

        // A default ArraySegment has a null array, while one over an empty array does not; the
        // round trip must keep that difference.
        var none = Serializer.Deserialize<UdpPacketFromServerData>(Serializer.Serialize(new UdpPacketFromServerData()));
        var empty = Serializer.Deserialize<UdpPacketFromServerData>(Serializer.Serialize(new UdpPacketFromServerData { Data = new ArraySegment<byte>([]) }));
        Assert.Null(none.Data.Array);
        Assert.NotNull(empty.Data.Array);
        Assert.Equal(0, empty.Data.Count);
    }
}
