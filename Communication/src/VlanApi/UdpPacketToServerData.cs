/*
 * Packet to the server: destination address and port, source port and payload segment, all public
 * fields.
 */
using System;

namespace Communication.VlanApi
{
    public class UdpPacketToServerData
    {
        public uint DestIp;
        public ushort DestPort;
        public ushort SrcPort;
        public ArraySegment<byte> Data;
    }
}
