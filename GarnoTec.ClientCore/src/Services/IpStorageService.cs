namespace GarnoTec.ClientCore.Services;

/// <summary>
/// Registered for the VLAN part; nothing in the client asks it for anything yet.
/// </summary>
public class IpStorageService
{
}
