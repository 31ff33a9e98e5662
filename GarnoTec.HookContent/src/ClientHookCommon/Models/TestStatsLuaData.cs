namespace GarnoTec.Client.ClientHookCommon.Models;

/// <summary>
/// What the game writes into a profile's testStats.lua when a match ends. WinnerTeam is -1 while
/// the match is unfinished.
/// </summary>
public class TestStatsLuaData
{
    public int WinnerTeam { get; set; } = -1;
    public List<Player> Players { get; set; } = new();

    public class Player
    {
        public string Nick { get; set; }
        public int Team { get; set; }
        public string Race { get; set; }
    }
}
