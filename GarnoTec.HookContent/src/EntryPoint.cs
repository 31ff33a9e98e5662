/*
 * Builds the hook's service container, starts its hosted services and, in Start, installs the
 * socket hooks. StartServices puts a SocketService in front of the given VLAN server connection
 * and registers the handlers the hooks run. Start calls it with a real UDP connection before
 * SocketHook.Init, so the container exists and the hosted services have been told to start before
 * any hooked call arrives.
 */
using System.Diagnostics;
using Communication;
using GarnoTec.Api.VLANServer;
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.HookHandlers;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.Services;
using GarnoTec.HookContent.Services;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.HookHandlers;
using GarnoTec.HookContent.WinSockets.Hooks;
using GarnoTec.HookContent.WinSockets.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace GarnoTec.HookContent;

/// <summary>
/// Where the hook starts in the game process, once the loader has brought the runtime in.
/// </summary>
public static class EntryPoint
{
    /// <summary>
    /// Started when the class's static fields are initialized. TimeStampProvider reports its
    /// Elapsed, so every time stamp counts from this one start.
    /// </summary>
    public static readonly Stopwatch Timer = Stopwatch.StartNew();

    /// <summary>
    /// Joins the hook's services, connects to the VLAN server and installs the socket hooks.
    /// </summary>
    public static ServiceProvider Start(HookConfig hookConfig, Func<HWID> hwid, string vlanServerAddress)
    {
        var services = StartServices(hookConfig, hwid, new VLANServerUDPConnection(vlanServerAddress));
        services.GetRequiredService<SocketHook>().Init();
        return services;
    }

    /// <summary>
    /// The hook's services over a connection to the VLAN server, with the hosted ones started.
    /// </summary>
    public static ServiceProvider StartServices(HookConfig hookConfig, Func<HWID> hwid, IVlanServerUDPConnection vlanServerConnection)
    {
        var services = new ServiceCollection();
        services.AddSingleton(hookConfig);
        services.AddSingleton(hwid);
        services.AddSingleton<ITimeStampProvider, TimeStampProvider>();
        services.AddSingleton(new UdpConnectionServiceWorkerSettings());
        services.AddSingleton<VlanServerConnectionStatus>();
        // The worker receives through SocketService, which feeds the game data to the game's sockets.
        services.AddSingleton(sp => new SocketService(vlanServerConnection, sp.GetRequiredService<HookIgnoredSocketsTrackerService>()));
        services.AddSingleton<IVlanServerUDPConnection>(sp => sp.GetRequiredService<SocketService>());
        services.AddSingleton<UdpConnectionServiceWorker>();
        services.AddSingleton<HookClientConnectionHostedService>();
        // This IHostedService registration resolves to the same singleton as the line above, which
        // is how the loop at the end starts it.
        services.AddSingleton<IHostedService>(sp => sp.GetRequiredService<HookClientConnectionHostedService>());
        services.AddSingleton<HookIgnoredSocketsTrackerService>();
        services.AddSingleton<SocketApi>();
        services.AddSingleton<SocketHook>();
        services.AddSingleton<ISocketHookHandler, SocketHookHandler>();
        services.AddSingleton<IBindHookHandler, BindHookHandler>();
        services.AddSingleton<IGetSockNameHookHandler, GetSockNameHookHandler>();
        services.AddSingleton<SoulstormPacketInterceptor>();
        // When all ISendToHookHandler services are resolved, they come in registration order, so
        // the interceptor runs ahead of SendToHookHandler. Resolving a single one gives
        // SendToHookHandler, the last registered. The same holds for IRecvFromHookHandler.
        services.AddSingleton<ISendToHookHandler>(sp => sp.GetRequiredService<SoulstormPacketInterceptor>());
        services.AddSingleton<ISendToHookHandler, SendToHookHandler>();
        services.AddSingleton<IRecvFromHookHandler>(sp => sp.GetRequiredService<SoulstormPacketInterceptor>());
        services.AddSingleton<IRecvFromHookHandler, RecvFromHookHandler>();
        services.AddSingleton<ISelectHookHandler, SelectHookHandler>();
        services.AddSingleton<IGetIpAddrTableHookHandler, GetIpAddrTableHookHandler>();
        services.AddSingleton<RandomRaceDisplayerService>();

        var provider = services.BuildServiceProvider();
        // The returned tasks are not awaited. HookClientConnectionHostedService only starts its
        // worker and returns a completed task.
        foreach (var hostedService in provider.GetServices<IHostedService>())
            hostedService.StartAsync(CancellationToken.None);
        return provider;
    }
}
