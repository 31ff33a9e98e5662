/*
 * Message naming, by integer id, the event to reset.
 */
namespace Communication.LocalHook
{
    public class WSAResetEvent : ILocalHookBasePacket
    {
        public int eventId;

        public WSAResetEvent(int eventId)
        {
            this.eventId = eventId;
        }
    }
}
