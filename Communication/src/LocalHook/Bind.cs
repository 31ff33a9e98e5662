/*
 * Message carrying a socket id and the IPv4 address and port, as raw numbers, to bind it to; the
 * empty constructor allows filling fields afterwards.
 */
namespace Communication.LocalHook
{
    public class Bind : ILocalHookBasePacket
    {
        public int sockId;
        public uint ip;
        public ushort port;

        public Bind()
        {
        }

        public Bind(int socketId, uint ip, ushort port)
        {
            sockId = socketId;
            this.ip = ip;
            this.port = port;
        }
    }
}
