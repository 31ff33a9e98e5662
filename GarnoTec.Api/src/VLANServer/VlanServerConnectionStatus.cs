namespace GarnoTec.Api.VLANServer;

/// <summary>
/// What the VLAN server last answered: this client's virtual IP and its account.
/// </summary>
public class VlanServerConnectionStatus
{
    public uint? VirtualIp { get; set; }
    public int? AccountId { get; set; }
}
