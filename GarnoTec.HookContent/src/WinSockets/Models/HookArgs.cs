/*
 * Argument structs for the hooked Winsock and IP Helper functions, with one field per native
 * parameter. Pointer fields such as NameLen, FromLen and size are in-out parameters the callee
 * writes through, and nint fields hold socket handles or addresses of native buffers.
 */
namespace GarnoTec.HookContent.WinSockets.Models;

// The parameters of the hooked stdcall functions in their order, each list taken as one struct.

public struct SocketArgs
{
    public int Af, Type, Protocol;
}

public struct BindArgs
{
    public nint Socket, Name;
    public int NameLen;
}

public unsafe struct GetSockNameArgs
{
    public nint Socket, Name;
    public int* NameLen;
}

public unsafe struct SendToArgs
{
    public nint Socket, Buf;
    public int Len, Flags;
    public SockAddrIn* To;
    public int ToLen;
}

public unsafe struct RecvFromArgs
{
    public nint Socket, Buf;
    public int Len, Flags;
    public SockAddrIn* From;
    public int* FromLen;
}

public struct SelectArgs
{
    public int Nfds;
    public nint ReadFds, WriteFds, ExceptFds, Timeout;
}

public unsafe struct GetIpAddrTableArgs
{
    public MIB_IPADDRTABLE* IpAddrTable;
    public uint* size;
    public int order;
}
