/*
 * Request naming a socket by id, and a response returning the IPv4 address and port as raw
 * numbers; both also have empty constructors so fields can be set afterwards.
 */
namespace Communication.LocalHook
{
    public class GetSockNameRequest : ILocalHookBasePacket
    {
        public int sockId;

        public GetSockNameRequest()
        {
        }

        public GetSockNameRequest(int sockId)
        {
            this.sockId = sockId;
        }
    }

    public class GetSockNameResponse
    {
        public uint ip;
        public ushort port;

        public GetSockNameResponse()
        {
        }

        public GetSockNameResponse(uint ip, ushort port)
        {
            this.ip = ip;
            this.port = port;
        }
    }
}
