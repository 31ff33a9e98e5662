/*
 * Byte-sized bug kinds with explicit values, so stored numbers stay fixed.
 */
namespace Communication.Enums
{
    public enum BugType : byte
    {
        GenBug = 0,
        FastT2 = 1,
    }
}
