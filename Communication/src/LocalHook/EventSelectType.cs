/*
 * Event flags as single bits; FD_READ is bit 0, value 1.
 */
namespace Communication.LocalHook
{
    public enum EventSelectType : int
    {
        FD_READ = 1 << 0,
    }
}
