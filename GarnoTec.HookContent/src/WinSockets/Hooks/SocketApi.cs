/*
 * Each field stays null until assigned, so calling through one earlier throws
 * NullReferenceException. The container holds one shared instance, so every user sees the same
 * delegates.
 */
namespace GarnoTec.HookContent.WinSockets.Hooks;

/// <summary>
/// The unhooked socket functions, set by SocketHook.Init.
/// </summary>
public class SocketApi
{
    public SocketHook.socket_Delegate socket;
    public SocketHook.recvfrom_Delegate recvfrom;
    public SocketHook.sendto_Delegate sendto;
    public SocketHook.select_Delegate select;
    public SocketHook.getsockname_Delegate getsockname;
    public SocketHook.bind_Delegate bind;
    public SocketHook.GetIpAddrTable_Delegate GetIpAddrTable;
}
