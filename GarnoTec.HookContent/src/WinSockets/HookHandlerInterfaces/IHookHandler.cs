using GarnoTec.HookContent.WinSockets.Models;

namespace GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;

/// <summary>
/// A handler around a hooked function: PreHook runs before the original function and a value it
/// returns replaces the call; PostHook sees the original's result and may replace it.
/// </summary>
public interface IHookHandler<TArgs, TResult>
{
    bool Enabled { get; }

    Optional<TResult> PreHook(TArgs args) => Optional<TResult>.Empty;

    Optional<TResult> PostHook(TArgs args, TResult result);
}

public interface ISocketHookHandler : IHookHandler<SocketArgs, nint>;

public interface IBindHookHandler : IHookHandler<BindArgs, int>;

public interface IGetSockNameHookHandler : IHookHandler<GetSockNameArgs, int>;

public interface ISendToHookHandler : IHookHandler<SendToArgs, int>;

public interface IRecvFromHookHandler : IHookHandler<RecvFromArgs, int>;

public interface ISelectHookHandler : IHookHandler<SelectArgs, int>;

public interface IGetIpAddrTableHookHandler : IHookHandler<GetIpAddrTableArgs, int>;
