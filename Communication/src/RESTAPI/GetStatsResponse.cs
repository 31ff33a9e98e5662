/*
 * Stats list response; each entry gives its own Id and an AccountId, a double Rating, victory and
 * loss counts, a nickname and a RatingPosition.
 */
using System.Collections.Generic;
using Communication.Enums;

namespace Communication.RESTAPI;

public class GetStatsResponse
{
    public List<GetStatsResponsePlayerStats> Stats { get; set; }
}

public class GetStatsResponsePlayerStats
{
    public int Id { get; set; }
    public int AccountId { get; set; }
    public double Rating { get; set; }
    public int Victories { get; set; }
    public int Losses { get; set; }
    public string Nickname { get; set; }
    
    public int RatingPosition { get; set; }
}
