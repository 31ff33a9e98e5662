namespace GarnoTec.Client.ClientHookCommon.Models;

/// <summary>
/// Settings the launcher hands to the hook in the game process.
/// </summary>
public class HookConfig
{
    public int? AccountId { get; set; }
}
