/*
 * Several main server addresses and one VLAN server address.
 */
namespace Communication.Settings;

public class ServerAddresses
{
    public string[] ServerAddress { get; set; }
    public string VlanServerAddress { get; set; }
}
