/*
 * Reasons a player statistic changed; Unknown is the default zero.
 */
namespace Communication.Enums
{
    public enum PlayerStatChangeReason
    {
        Unknown,
        StatisticsGame,
    }
}
