using Communication.VlanApi;

namespace GarnoTec.Api.VLANServer;

/// <summary>
/// Sends game data to another client's virtual IP through the VLAN server.
/// </summary>
public class VLANServerUDPClient
{
    private readonly IVlanServerUDPConnection _connection;

    public VLANServerUDPClient(IVlanServerUDPConnection connection)
    {
        _connection = connection;
    }

    public Task SendAsync(uint destIp, ushort destPort, ushort srcPort, ArraySegment<byte> data) =>
        _connection.SendAsync(new UdpPacketToServerData { DestIp = destIp, DestPort = destPort, SrcPort = srcPort, Data = data });
}
