/*
 * Request carrying a socket id, a length and flags for a receive, and a response with the sender's
 * IPv4 address and port, the received bytes and an error code. Unlike the other responses shown,
 * RecvFromResponse also implements ILocalHookBasePacket.
 */
namespace Communication.LocalHook
{
    public class RecvFromRequest : ILocalHookBasePacket
    {
        public int sockId;
        public int length;
        public int flags;

        public RecvFromRequest()
        {
        }

        public RecvFromRequest(int sockId, int length, int flags)
        {
            this.sockId = sockId;
            this.length = length;
            this.flags = flags;
        }
    }

    public class RecvFromResponse : ILocalHookBasePacket
    {
        public uint ip;
        public ushort port;
        public byte[] data;
        public int error;

        public RecvFromResponse()
        {
        }

        /// <summary>
        /// Sets only error, leaving ip and port at 0 and data null.
        /// </summary>
        public RecvFromResponse(int error)
        {
            this.error = error;
        }

        public RecvFromResponse(uint ip, ushort port, byte[] data, int error)
        {
            this.ip = ip;
            this.port = port;
            this.data = data;
            this.error = error;
        }
    }
}
