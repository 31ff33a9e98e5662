namespace GarnoTec.ClientCore.Enums;

/// <summary>
/// How the game's network traffic is seen.
/// </summary>
public enum SniffingType
{
    RawSockets,
}
