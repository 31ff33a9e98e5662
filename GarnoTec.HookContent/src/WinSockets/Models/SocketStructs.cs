using System.Buffers.Binary;
using System.Runtime.InteropServices;

namespace GarnoTec.HookContent.WinSockets.Models;

/// <summary>
/// An IPv4 address as it lies in memory (first octet in the low byte).
/// </summary>
public record struct AddressIP4(uint Address)
{
    public static AddressIP4 Broadcast => new(uint.MaxValue);
}

/// <summary>
/// sockaddr_in: Port and IPAddress in network byte order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SockAddrIn
{
    public short Family;
    public ushort Port;
    public AddressIP4 IPAddress;
    public long Zero;
}

[StructLayout(LayoutKind.Sequential)]
public struct MIB_IPADDRROW
{
    public uint Addr, Index, Mask, BCastAddr, ReasmSize;
    public ushort unused, Type;
}

/// <summary>
/// MIB_IPADDRTABLE with room for the two rows the hook reports.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MIB_IPADDRTABLE
{
    public uint numEntries;
    public MIB_IPADDRROW firstEntry, secondEntry;
}

public static class ByteHelper
{
    public static ushort ReverseBytesOrder(ushort value) => BinaryPrimitives.ReverseEndianness(value);
}
