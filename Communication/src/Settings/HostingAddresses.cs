/*
 * Address strings for the main server and the VLAN server.
 */
namespace Communication.Settings
{
    public class HostingAddresses
    {
        public string Server { get; set; }
        public string VlanServer { get; set; }
    }
}
