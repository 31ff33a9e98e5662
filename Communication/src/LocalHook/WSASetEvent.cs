/*
 * Message naming, by integer id, the event to set.
 */
namespace Communication.LocalHook
{
    public class WSASetEvent : ILocalHookBasePacket
    {
        public int eventId;

        public WSASetEvent(int eventId)
        {
            this.eventId = eventId;
        }
    }
}
