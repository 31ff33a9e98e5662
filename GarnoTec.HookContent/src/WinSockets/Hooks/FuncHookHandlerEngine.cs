using System.Runtime.InteropServices;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using Reloaded.Hooks;
using Reloaded.Hooks.Definitions;

namespace GarnoTec.HookContent.WinSockets.Hooks;

/// <summary>
/// Runs the handlers of one hooked function around its original: the first enabled handler whose
/// PreHook answers decides the result, otherwise the original runs and the first PostHook that
/// answers replaces its result.
/// </summary>
public class FuncHookHandlerEngine<TArgs, TResult>
{
    private readonly IHookHandler<TArgs, TResult>[] _handlers;
    // The installed hooks, kept so their delegates stay alive.
    private readonly List<object> _hooks = new();

    public Func<TArgs, TResult> OriginalFunction { get; private set; }

    public FuncHookHandlerEngine(IHookHandler<TArgs, TResult>[] handlers, Func<TArgs, TResult> originalFunction = null)
    {
        _handlers = handlers;
        OriginalFunction = originalFunction;
    }

    /// <summary>
    /// Hooks every export in targets. A function exported by two modules can be the same code, so
    /// the original is the one behind the first hook, which no other hook precedes.
    /// </summary>
    public static FuncHookHandlerEngine<TArgs, TResult> Create<TDelegate>(IHookHandler<TArgs, TResult>[] handlers,
        Func<FuncHookHandlerEngine<TArgs, TResult>, TDelegate> makeHookDelegate, Func<TDelegate, Func<TArgs, TResult>> toFunc,
        params (string Module, string Function)[] targets) where TDelegate : Delegate
    {
        var engine = new FuncHookHandlerEngine<TArgs, TResult>(handlers);
        foreach (var (module, function) in targets)
        {
            var hook = ReloadedHooks.Instance.CreateHook(makeHookDelegate(engine), NativeLibrary.GetExport(NativeLibrary.Load(module), function)).Activate();
            engine._hooks.Add(hook);
            engine.OriginalFunction ??= toFunc(hook.OriginalFunction);
        }
        return engine;
    }

    public TResult Handle(TArgs args)
    {
        foreach (var handler in _handlers)
            if (handler.Enabled && handler.PreHook(args) is { HasValue: true } preResult)
                return preResult.Value;

        var result = OriginalFunction(args);
        foreach (var handler in _handlers)
            if (handler.Enabled && handler.PostHook(args, result) is { HasValue: true } postResult)
                return postResult.Value;
        return result;
    }
}
