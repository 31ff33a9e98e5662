/*
 * Request for a new socket with address family, type and protocol as plain integers, and a
 * response carrying the id assigned to it; other messages name sockets by such ids.
 */
namespace Communication.LocalHook
{
    public class NewSocketRequest : ILocalHookBasePacket
    {
        public int addressFamily;
        public int type;
        public int protocol;

        public NewSocketRequest(int addressFamily, int type, int protocol)
        {
            this.addressFamily = addressFamily;
            this.type = type;
            this.protocol = protocol;
        }

        public NewSocketRequest()
        {
        }
    }

    public class NewSocketResponse
    {
        public int sockId;

        public NewSocketResponse(int sockId)
        {
            this.sockId = sockId;
        }
    }
}
