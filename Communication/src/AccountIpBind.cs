/*
 * Binds an account id to a real IP and port and a virtual IP.
 */
namespace Communication;

public class AccountIpBind
{
    public int AccountId { get; set; }
    public uint RealIp { get; set; }
    public ushort RealPort { get; set; }

    public uint VirtualIp { get; set; }
}
