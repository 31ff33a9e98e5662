/*
 * Keep-alive to the server: identification plus a hardware id.
 */
namespace Communication.VlanApi;

public class UdpPacketToServerKeepAlive
{
    public int Identification { get; set; }
    public HWID Hwid { get; set; }
}
