/*
 * Keep-alive from the server: identification, an IP and an optional account id.
 */
namespace Communication.VlanApi;

public class UdpPacketFromServerKeepAlive
{
    public int Identification { get; set; }
    public uint Ip { get; set; }
    public int? AccountId { get; set; }
}
