/*
 * Packet from the server: source address and port, destination port, and a payload as
 * ArraySegment<byte>, the type Serializer gives its own formatter.
 */
using System;

namespace Communication.VlanApi
{
    public class UdpPacketFromServerData
    {
        public uint SrcIp { get; set; }
        public ushort SrcPort { get; set; }
        public ushort DestPort { get; set; }

        public ArraySegment<byte> Data { get; set; }
    }
}
