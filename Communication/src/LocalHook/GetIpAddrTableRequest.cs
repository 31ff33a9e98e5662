/*
 * A request with no fields, and a response holding a single IPv4 address as a raw UInt32, the only
 * entry it can carry.
 */
namespace Communication.LocalHook
{
    public class GetIpAddrTableRequest : ILocalHookBasePacket
    {
    }

    public class GetIpAddrTableResponse
    {
        public uint ip;

        public GetIpAddrTableResponse()
        {
        }

        public GetIpAddrTableResponse(uint ip)
        {
            this.ip = ip;
        }
    }
}
