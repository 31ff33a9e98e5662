/*
 * Mod categories with explicit values; Unknown is 0, the default.
 */
namespace Communication.Enums
{
    public enum ModType
    {
        Unknown = 0,
        BasicMod = 1,
        Map = 2,
        ServiceMod = 3
    }
}
