// Part of the stand-in for the game's side of the hook: the game's socket calls as the installed
// detours hand them to the hook's handler engines. The original functions behind them are this
// machine's libc socket calls; GetIpAddrTable has none here and answers ERROR_NOT_SUPPORTED.
using System.Runtime.InteropServices;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Hooks;
using GarnoTec.HookContent.WinSockets.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GameHookExample;

public unsafe class HookedWinsock(IServiceProvider services)
{
    public readonly FuncHookHandlerEngine<SocketArgs, nint> Socket = new(Handlers<ISocketHookHandler>(services), x => socket(x.Af, x.Type, x.Protocol));
    public readonly FuncHookHandlerEngine<BindArgs, int> Bind = new(Handlers<IBindHookHandler>(services), x => bind((int)x.Socket, x.Name, x.NameLen));
    public readonly FuncHookHandlerEngine<GetSockNameArgs, int> GetSockName = new(Handlers<IGetSockNameHookHandler>(services), x => getsockname((int)x.Socket, x.Name, x.NameLen));
    public readonly FuncHookHandlerEngine<SendToArgs, int> SendTo = new(Handlers<ISendToHookHandler>(services), x => (int)sendto((int)x.Socket, x.Buf, x.Len, x.Flags, x.To, x.ToLen));
    public readonly FuncHookHandlerEngine<RecvFromArgs, int> RecvFrom = new(Handlers<IRecvFromHookHandler>(services), x => (int)recvfrom((int)x.Socket, x.Buf, x.Len, x.Flags, x.From, x.FromLen));
    public readonly FuncHookHandlerEngine<GetIpAddrTableArgs, int> GetIpAddrTable = new(Handlers<IGetIpAddrTableHookHandler>(services), _ => 50);

    private static T[] Handlers<T>(IServiceProvider services) => services.GetServices<T>().ToArray();

    [DllImport("libc")]
    private static extern int socket(int af, int type, int protocol);

    [DllImport("libc")]
    private static extern int bind(int socket, nint address, int addressLength);

    [DllImport("libc")]
    private static extern int getsockname(int socket, nint address, int* addressLength);

    [DllImport("libc")]
    private static extern nint sendto(int socket, nint buffer, nint length, int flags, SockAddrIn* to, int toLength);

    [DllImport("libc")]
    private static extern nint recvfrom(int socket, nint buffer, nint length, int flags, SockAddrIn* from, int* fromLength);
}
