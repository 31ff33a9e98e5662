/*
 * Sends and receives typed packets over one UDP socket connected to the VLAN server. SendAsync
 * puts a type byte from PacketDiscriminator in front of the serialized packet. ReceiveAsync maps
 * the first byte back to a type and deserializes the rest from offset 1. Only server keep-alive
 * and data packets are accepted; any other type throws.
 */
using System.Net.Sockets;
using Communication;
using Communication.VlanApi;

namespace GarnoTec.Api.VLANServer;

public interface IVlanServerUDPConnection
{
    Task SendAsync<T>(T packet);
    Task<object> ReceiveAsync(CancellationToken cancellationToken);
}

/// <summary>
/// The UDP socket to the VLAN server ("host:port"). A datagram is the packet's
/// PacketDiscriminator byte followed by the serialized packet.
/// </summary>
public class VLANServerUDPConnection : IVlanServerUDPConnection, IDisposable
{
    private readonly UdpClient _udpClient = new();

    public VLANServerUDPConnection(string address)
    {
        // Splits at the last colon, so "localhost:5000" gives host "localhost" and port 5000.
        int separator = address.LastIndexOf(':');
        // Connecting fixes the default remote endpoint, which lets SendAsync leave the endpoint
        // out.
        _udpClient.Connect(address[..separator], int.Parse(address[(separator + 1)..]));
    }

    public async Task SendAsync<T>(T packet)
    {
        byte[] datagram = [PacketDiscriminator.Get(typeof(T)), .. Serializer.Serialize(packet)];
        await _udpClient.SendAsync(datagram);
    }

    public async Task<object> ReceiveAsync(CancellationToken cancellationToken)
    {
        var buffer = (await _udpClient.ReceiveAsync(cancellationToken)).Buffer;
        var type = PacketDiscriminator.Get(buffer[0]);
        if (type == typeof(UdpPacketFromServerKeepAlive))
            return Serializer.Deserialize<UdpPacketFromServerKeepAlive>(buffer, 1);
        if (type == typeof(UdpPacketFromServerData))
            return Serializer.Deserialize<UdpPacketFromServerData>(buffer, 1);
        throw new InvalidDataException($"Unexpected packet from the VLAN server: {type.Name}");
    }

    public void Dispose() => _udpClient.Dispose();
}
