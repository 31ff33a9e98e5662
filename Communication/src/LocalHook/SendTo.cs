/*
 * Message with data to send from a socket id, plus flags and a destination IPv4 address and port
 * as raw numbers; the constructor stores the array reference, not a copy.
 */
namespace Communication.LocalHook
{
    public class SendTo : ILocalHookBasePacket
    {
        public int sockId;
        public byte[] data;
        public int flags;
        public uint ip;
        public ushort port;

        public SendTo()
        {
        }

        public SendTo(int socketId, byte[] data, int flags, uint ip, ushort port)
        {
            sockId = socketId;
            this.data = data;
            this.flags = flags;
            this.ip = ip;
            this.port = port;
        }
    }
}
