/*
 * Stats query with filters, sorting and Take/Skip paging; every member is nullable, so any of them
 * may be left unset.
 */
using Communication.Enums;

namespace Communication.RESTAPI;

public class GetStatsRequest
{
    public StatisticsType? StatisticsType { get; set; }
    public int? ModFamilyId { get; set; }
    public string? TextContains { get; set; }
    public int[]? PlayerStatsIds { get; set; }
    
    public PlayerStatsSortType? SortField { get; set; }
    public SortOrderType? SortOrder { get; set; }

    public int? Take { get; set; }
    public int? Skip { get; set; }
}
