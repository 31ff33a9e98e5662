/*
 * Player statistics sort keys, stored as int, with Rating as zero.
 */
namespace Communication.Enums
{
    public enum PlayerStatsSortType : int
    {
        Rating,
        WinRate,
        Victories,
        Losses,
        GamesCount
    }
}
