/*
 * Installs hooks on socket, recvfrom, sendto, select, getsockname and bind in both Ws2_32.dll and
 * WSOCK32.dll, and on GetIpAddrTable in iphlpapi.dll. Each call is routed through a
 * FuncHookHandlerEngine that holds the injected handlers for it. The constructor only orders and
 * stores the handler sets; Init builds the engines and then publishes each engine's
 * OriginalFunction into the shared SocketApi, so other code can reach the native functions without
 * passing through the handlers. Init must run before anything calls through SocketApi.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using GarnoTec.Api.VLANServer;
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using Reloaded.Hooks.Definitions;
using Reloaded.Hooks.Definitions.X86;
using Communication;
using GarnoTec.HookContent.Services;
using Serilog;
using CallingConvention = System.Runtime.InteropServices.CallingConvention;

namespace GarnoTec.HookContent.WinSockets.Hooks;

public class SocketHook
{

    /// <summary>
    /// Each delegate matches a hooked export as stdcall. SetLastError keeps the native error code
    /// readable after the call, and the Function attribute gives Reloaded.Hooks the same
    /// convention. The single args value takes the place of the native parameter list.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true)]
    [Function(CallingConventions.Stdcall)]
    public unsafe delegate nint socket_Delegate(SocketArgs args);
    /// <summary>
    /// Each engine field is null until Init assigns it.
    /// </summary>
    private FuncHookHandlerEngine<SocketArgs, nint>? _socketHandlerEngine;

    [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true)]
    [Function(CallingConventions.Stdcall)]
    public unsafe delegate int  recvfrom_Delegate(RecvFromArgs args);
    private FuncHookHandlerEngine<RecvFromArgs, int>? _recvfromHandlerEngine;


    [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true)]
    [Function(CallingConventions.Stdcall)]
    public unsafe delegate int  sendto_Delegate(SendToArgs args);
    private FuncHookHandlerEngine<SendToArgs, int> _sendtoHandlerEngine;

    [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true)]
    [Function(CallingConventions.Stdcall)]
    public unsafe delegate int  select_Delegate(SelectArgs args);
    private FuncHookHandlerEngine<SelectArgs, int>? _selectHandlerEngine;

    [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true)]
    [Function(CallingConventions.Stdcall)]
    public unsafe delegate int  bind_Delegate(BindArgs args);
    private FuncHookHandlerEngine<BindArgs, int>? _bindHandlerEngine;

    [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true)]
    [Function(CallingConventions.Stdcall)]
    public unsafe delegate int  getsockname_Delegate(GetSockNameArgs args);
    private FuncHookHandlerEngine<GetSockNameArgs, int>? _getsocknameHandlerEngine;

    [UnmanagedFunctionPointer(CallingConvention.StdCall, SetLastError = true)]
    [Function(CallingConventions.Stdcall)]
    public unsafe delegate int GetIpAddrTable_Delegate(GetIpAddrTableArgs args);
    private FuncHookHandlerEngine<GetIpAddrTableArgs, int>? _getIpAddrTableHandlerEngine;

    
    /// <summary>
    /// Handler sets come from injection; the recvfrom and sendto sets are reordered in the
    /// constructor, and the rest are stored as given and turned into arrays in Init.
    /// </summary>
    private readonly IEnumerable<IRecvFromHookHandler> _recvFromHookHandlers;
    private readonly IEnumerable<ISendToHookHandler> _sendToHookHandlers;
    private readonly IEnumerable<ISocketHookHandler> _socketHookHandlers;
    private readonly IEnumerable<ISelectHookHandler> _selectHookHandlers;
    private readonly IEnumerable<IBindHookHandler> _bindHookHandlers;
    private readonly IEnumerable<IGetSockNameHookHandler> _getSockNameHookHandlers;
    private readonly IEnumerable<IGetIpAddrTableHookHandler> _getIpAddrTableHookHandlers;
    private readonly SocketApi _socketApi;



    public SocketHook(UdpConnectionServiceWorker udpConnectionServiceWorker, IEnumerable<IRecvFromHookHandler> recvFromHookHandlers, IEnumerable<ISendToHookHandler> sendToHookHandlers, IEnumerable<ISocketHookHandler> socketHookHandlers, IEnumerable<ISelectHookHandler> selectHookHandlers, IEnumerable<IBindHookHandler> bindHookHandlers, IEnumerable<IGetSockNameHookHandler> getSockNameHookHandlers, IEnumerable<IGetIpAddrTableHookHandler> getIpAddrTableHookHandlers, SocketApi socketApi)
    {
        // Sorting on a bool in descending order puts SoulstormPacketInterceptor handlers first,
        // and the sort is stable, so [A, Soulstorm, B] becomes [Soulstorm, A, B]. ToArray fixes
        // that order once.
        _recvFromHookHandlers = recvFromHookHandlers.OrderByDescending(x => x.GetType() == typeof(GarnoTec.HookContent.Games.DawnOfWarSoulstorm.HookHandlers.SoulstormPacketInterceptor)).ToArray();
        _sendToHookHandlers = sendToHookHandlers.OrderByDescending(x => x.GetType() == typeof(GarnoTec.HookContent.Games.DawnOfWarSoulstorm.HookHandlers.SoulstormPacketInterceptor)).ToArray();
        _socketHookHandlers = socketHookHandlers;
        _selectHookHandlers = selectHookHandlers;
        _bindHookHandlers = bindHookHandlers;
        _getSockNameHookHandlers = getSockNameHookHandlers;
        _getIpAddrTableHookHandlers = getIpAddrTableHookHandlers;
        _socketApi = socketApi;
        // Only the thread running the constructor gets the invariant culture; hook callbacks on
        // other threads keep their own.
        Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Each Create call receives the handler array, a factory that wraps the engine's Handle method
    /// in the hooked delegate type, an accessor for that delegate's Invoke, and the module and
    /// export pairs to hook.
    /// </summary>
    public void Init()
    {
        _recvfromHandlerEngine = FuncHookHandlerEngine<RecvFromArgs, int>.Create<recvfrom_Delegate>(_recvFromHookHandlers.ToArray(), x => new recvfrom_Delegate(x.Handle), x => x.Invoke,
            ("Ws2_32.dll", "recvfrom"),
            ("WSOCK32.dll", "recvfrom"));
        
        // The library order is reversed compared with the other hooks. Nothing in the code
        // depends on that order.
        _sendtoHandlerEngine = FuncHookHandlerEngine<SendToArgs, int>.Create<sendto_Delegate>(_sendToHookHandlers.ToArray(), x => new sendto_Delegate(x.Handle), x => x.Invoke,
            ("WSOCK32.dll", "sendto"),
            ("Ws2_32.dll", "sendto"));
        
        _socketHandlerEngine = FuncHookHandlerEngine<SocketArgs, nint>.Create<socket_Delegate>(_socketHookHandlers.ToArray(), x => new socket_Delegate(x.Handle), x => x.Invoke,
            ("Ws2_32.dll", "socket"),
            ("WSOCK32.dll", "socket"));

        _selectHandlerEngine = FuncHookHandlerEngine<SelectArgs, int>.Create<select_Delegate>(_selectHookHandlers.ToArray(), x => new select_Delegate(x.Handle), x => x.Invoke,
            ("Ws2_32.dll", "select"),
            ("WSOCK32.dll", "select"));
        
        _getsocknameHandlerEngine = FuncHookHandlerEngine<GetSockNameArgs, int>.Create<getsockname_Delegate>(_getSockNameHookHandlers.ToArray(), x => new getsockname_Delegate(x.Handle), x => x.Invoke,
            ("Ws2_32.dll", "getsockname"),
            ("WSOCK32.dll", "getsockname"));
        
        _bindHandlerEngine = FuncHookHandlerEngine<BindArgs, int>.Create<bind_Delegate>(_bindHookHandlers.ToArray(), x => new bind_Delegate(x.Handle), x => x.Invoke,
            ("Ws2_32.dll", "bind"),
            ("WSOCK32.dll", "bind"));

        // Only one module and export pair is given for GetIpAddrTable.
        _getIpAddrTableHandlerEngine = FuncHookHandlerEngine<GetIpAddrTableArgs, int>.Create<GetIpAddrTable_Delegate>(_getIpAddrTableHookHandlers.ToArray(), x => new GetIpAddrTable_Delegate(x.Handle), x => x.Invoke,
            ("iphlpapi.dll", "GetIpAddrTable"));

        // The ! operators rely on each Create above having returned an engine. Wrapping
        // OriginalFunction.Invoke lets SocketApi callers run the unhooked functions, so a handler
        // calling through SocketApi does not re-enter its own hook.
        _socketApi.socket = new socket_Delegate(_socketHandlerEngine!.OriginalFunction.Invoke);
        _socketApi.recvfrom = new recvfrom_Delegate(_recvfromHandlerEngine!.OriginalFunction.Invoke);
        _socketApi.sendto = new sendto_Delegate(_sendtoHandlerEngine!.OriginalFunction.Invoke);
        _socketApi.select = new select_Delegate(_selectHandlerEngine!.OriginalFunction.Invoke);
        _socketApi.getsockname = new getsockname_Delegate(_getsocknameHandlerEngine!.OriginalFunction.Invoke);
        _socketApi.bind = new bind_Delegate(_bindHandlerEngine!.OriginalFunction.Invoke);
        _socketApi.GetIpAddrTable = new GetIpAddrTable_Delegate(_getIpAddrTableHandlerEngine!.OriginalFunction.Invoke);
    }
}
