namespace Communication.Enums
{
    /// <summary>
    /// Global is 0; inserting a member renumbers all later categories.
    /// </summary>
    public enum StatisticsType : int
    {
        Global, //  Overall table
        PvP, // 1 vs 1 with no draw option. Teams game 1 vs 1. One leaver in 1 vs 1 means other won
        _2v2, // 2 vs 2. One leaver isn't enough for win
        _3v3_4v4, // 3 vs 3 and 4 ve 4
        _2TeamsExceptPvp, // 2 teams (not ffa) but not equal to 1 vs 1, 2 vs 2, 3 vs 3; 4 vs 4
        FFA // ffa. Not teams or 2 teams with max(team size) > 4
    }
}
