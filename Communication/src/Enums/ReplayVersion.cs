/*
 * Replay format versions, stored as the int values 9 and 10.
 */
namespace Communication.Enums
{
    public enum ReplayVersion : int
    {
        _1_2 = 9,
        Steam = 10,
    }
}
