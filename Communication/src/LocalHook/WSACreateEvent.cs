/*
 * Message without fields; its type alone carries the request.
 */
namespace Communication.LocalHook
{
    public class WSACreateEvent : ILocalHookBasePacket
    {
    }
}
