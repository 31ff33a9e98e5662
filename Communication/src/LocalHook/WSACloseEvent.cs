/*
 * Message naming, by integer id, the event object to close.
 */
namespace Communication.LocalHook
{
    public class WSACloseEvent : ILocalHookBasePacket
    {
        public int eventId;

        public WSACloseEvent(int eventId)
        {
            this.eventId = eventId;
        }
    }
}
