/*
 * Message naming, by integer id, the socket to close.
 */
namespace Communication.LocalHook
{
    public class CloseSocket : ILocalHookBasePacket
    {
        public int sockId;

        public CloseSocket(int sockId)
        {
            this.sockId = sockId;
        }
    }
}
