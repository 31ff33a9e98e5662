/*
 * Two-way map between one-byte ids and the four VLAN packet types; an id or type missing from the
 * table makes the dictionary indexer throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.VlanApi;

public static class PacketDiscriminator
{
    private static readonly Dictionary<byte, Type> s_byId = new()
    {
        [0] = typeof(UdpPacketToServerData),
        [1] = typeof(UdpPacketToServerKeepAlive),
        [2] = typeof(UdpPacketFromServerData),
        [3] = typeof(UdpPacketFromServerKeepAlive),
    };

    /// <summary>
    /// Built from s_byId, so it must stay declared after it, because static field initializers run
    /// in textual order.
    /// </summary>
    private static readonly Dictionary<Type, byte> s_byType = s_byId.ToDictionary(x => x.Value, x => x.Key);

    public static Type Get(byte id) => s_byId[id];
    public static byte Get(Type type) => s_byType[type];
}
