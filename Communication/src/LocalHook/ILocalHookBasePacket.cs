/*
 * A member-less interface that packet types can implement as a shared base.
 */
namespace Communication.LocalHook
{
    public interface ILocalHookBasePacket
    {
    }
}
