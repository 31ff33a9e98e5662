/*
 * Replay slot occupant kinds; EmptySlot is zero, the rest follow in order.
 */
namespace Communication.Enums
{
    public enum ReplayPlayerType : int
    {
        EmptySlot,
        Host,
        Computer,
        Spectator,
        Player,
    }
}
