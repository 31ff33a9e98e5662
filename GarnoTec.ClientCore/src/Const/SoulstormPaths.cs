namespace GarnoTec.ClientCore.Const;

public static class SoulstormPaths
{
    /// <summary>
    /// Multiplayer maps, relative to the game folder.
    /// </summary>
    public static readonly string MapsDir = Path.Combine("DXP2", "Data", "Scenarios", "mp");
}
