using System.Text.RegularExpressions;

namespace GarnoTec.Client.ClientHookCommon.Models;

/// <summary>
/// Reads the game's testStats.Lua: one table, GSGameStats = { ..., player_0 = { PName = "...",
/// PRace = "...", PTeam = 0, PFnlState = 5, ... }, player_1 = { ... }, ... }. PFnlState 5 marks a
/// player among the winners; with none marked the match is unfinished and WinnerTeam stays -1.
/// </summary>
public static class TestStatsLuaReader
{
    private const string WinnerState = "5";

    private static readonly Regex s_player = new(@"player_\d+\s*=\s*\{(?<body>(?:[^{}]|\{[^{}]*\})*)\}");
    private static readonly Regex s_field = new(@"(?<key>\w+)\s*=\s*(?:""(?<value>[^""]*)""|(?<value>[^,\s{}]+))");

    public static TestStatsLuaData Read(string lua)
    {
        var data = new TestStatsLuaData();
        foreach (Match player in s_player.Matches(lua))
        {
            var fields = new Dictionary<string, string>();
            foreach (Match field in s_field.Matches(player.Groups["body"].Value))
                fields.TryAdd(field.Groups["key"].Value, field.Groups["value"].Value);

            var team = int.Parse(fields["PTeam"]);
            data.Players.Add(new TestStatsLuaData.Player { Nick = fields["PName"], Race = fields["PRace"], Team = team });
            if (fields.GetValueOrDefault("PFnlState") == WinnerState)
                data.WinnerTeam = team;
        }
        return data;
    }
}
