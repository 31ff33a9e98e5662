/*
 * Message pairing a socket id with an event id and an EventSelectType flag set such as FD_READ.
 */
namespace Communication.LocalHook
{
    public class WSAEventSelect : ILocalHookBasePacket
    {
        public int sockId;
        public int eventId;
        public EventSelectType eventSelectType;

        public WSAEventSelect(int sockId, int eventId, EventSelectType eventSelectType)
        {
            this.sockId = sockId;
            this.eventId = eventId;
            this.eventSelectType = eventSelectType;
        }
    }
}
