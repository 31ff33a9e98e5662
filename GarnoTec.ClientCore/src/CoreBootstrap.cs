/*
 * Sets up the client's core at startup. AddCoreServices registers the service graph in a
 * dependency-injection collection and reads the server addresses from clientsettings.json in the
 * current directory. Initialize works on the built container in DependencyInjector.Services, so
 * that container has to hold these registrations first. Initialize runs in a fixed order: it stops
 * other processes named "garnotec", runs a one-time cleanup of an old install, creates the data
 * folder, and then resolves and starts the background workers. Every failure in the first two
 * steps is caught and logged, so startup goes on.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;
using GarnoTec.Api.Server;
using GarnoTec.Api.VLANServer;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.HostedServices;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Patches;
using GarnoTec.ClientCore.Repositories;
using GarnoTec.ClientCore.Mods;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Communication.Settings;
using GarnoTec.HookContent.Services;

namespace GarnoTec.ClientCore;

public static class CoreBootstrap
{
    /// <summary>
    /// These hold the instances resolved in RunBackgroundServices, so they stay referenced from
    /// this static class for the life of the process.
    /// </summary>
    private static StatisticsService s_statisticsService;
    private static AuthorizationService s_authorizationService;
    private static UdpConnectionServiceWorker s_udpConnectionServiceWorker;
    private static IHostedService[] s_hostedServices;

    public static void Initialize()
    {
        // Each step below is wrapped so that it logs rather than throws. Folder creation and
        // service start-up therefore still run if one of these steps fails.
        TryKillOtherGarnotecProcesses();
        TryRemoveLegacyInstallation();
        Directory.CreateDirectory(Config.GarnoTecFolder);
        RunBackgroundServices();
        Log.Information("ServerGc:{IsServerGc}  LatencyMode:{LatencyMode}", GCSettings.IsServerGC, GCSettings.LatencyMode);
    }

    public static void Terminate()
    {
    }

    private static void RunBackgroundServices()
    {
        s_statisticsService = DependencyInjector.Services.GetRequiredService<StatisticsService>();

        s_authorizationService = DependencyInjector.Services.GetRequiredService<AuthorizationService>();

        s_udpConnectionServiceWorker = DependencyInjector.Services.GetRequiredService<UdpConnectionServiceWorker>();
        // The returned task is not awaited, so Initialize goes on while the worker starts. This
        // worker is registered by its concrete type, not as IHostedService, which is why it is
        // started here on its own.
        s_udpConnectionServiceWorker.StartAsync(CancellationToken.None);
        // Picks up every IHostedService registration, such as SoulstormFogRemoverHostedService.
        // Each one is started the same way, without awaiting.
        s_hostedServices = DependencyInjector.Services.GetServices<IHostedService>().ToArray();
        foreach (var service in s_hostedServices)
        {
            service.StartAsync(CancellationToken.None);
        }
    }

    public static void AddCoreServices(this IServiceCollection services)
    {
        // Read at registration time from a path relative to the current directory. A missing or
        // unreadable file throws here, and registration stops before any service below is added.
        var serverAddresses = System.Text.Json.JsonSerializer
            .Deserialize<ClientSettingsModel>(File.ReadAllText("clientsettings.json")).ServerAddresses;

        services.AddSingleton<IHostedService, SoulstormFogRemoverHostedService>();
        services.AddSingleton<ITimeStampProvider, TimeStampProvider>();
        services.AddSingleton<UdpConnectionServiceWorkerSettings>(new UdpConnectionServiceWorkerSettings());
        services.AddSingleton<UdpConnectionServiceWorker>();
        services.AddSingleton<VlanServerConnectionStatus>();
        // Forwards to the concrete registration below, so the interface and the class resolve to
        // the same single instance.
        services.AddSingleton<IVlanServerUDPConnection, VLANServerUDPConnection>(sp =>
            sp.GetRequiredService<VLANServerUDPConnection>());
        // Built on first resolve from Server.VlanServerAddress as it is at that moment.
        services.AddSingleton<VLANServerUDPConnection>(_ =>
            new VLANServerUDPConnection(Server.VlanServerAddress));
        // Transient, so every resolve creates a new client.
        services.AddTransient<VLANServerUDPClient>();
        services.AddSingleton<SoulstormNicknameProvider>();
        // The container hands out the existing Server.hc instance rather than building one.
        services.AddSingleton<ServerHttpClient>(_ => Server.hc);
        services.AddSingleton<IpStorageService>();
        services.AddSingleton<SoulstormLauncherService>();
        // Each resolve gets a new provider rooted at Config.CacheFolder.
        services.AddTransient<ModContentProvider>(_ => new ModContentProvider(Config.CacheFolder));
        services.AddTransient<ModificationCleaner>();
        services.AddTransient<ModificationValidator>();
        services.AddTransient<ModificationVerifier>();
        services.AddTransient<ModificationFilesDownloader>();
        services.AddTransient<ModificationFilesUnpacker>();
        services.AddTransient<ModificationInstaller>();
        services.AddTransient<ModificationUninstaller>();
        services.AddTransient<Patch12>();
        services.AddTransient<PatchUnlockRaces>();
        services.AddTransient<PatchRuFont>();
        services.AddTransient<PatchCamera>();
        services.AddTransient<PatchRemoveWeather>();
        services.AddSingleton<IMapsRepository, MapsRepository>();
        services.AddSingleton<ServerAddresses>(serverAddresses);
        // A singleton, so the whole process shares one CacheHwidProvider around an aggregator of
        // the two hardware-id sources.
        services.AddSingleton<IHwidProvider>(_ =>
            new CacheHwidProvider(new AggregatorHwidProvider(
                new SystemManagementHwidProvider(),
                new WmicConsoleHwidProvider()
            )));
        // The VLAN keep-alive names this machine by the same hardware id.
        services.AddSingleton<Func<Communication.HWID>>(sp => () => sp.GetRequiredService<IHwidProvider>().GenerateHwid().ToHWID());
        services.AddSingleton<AuthorizationService>();
        services.AddSingleton<StatisticsService>();
        services.AddSingleton<SoulstormLobbyInfoUpdater>();
        services.AddSingleton<HookService>();
    }

    private static void TryRemoveLegacyInstallation()
    {
        // The flag is set only after CleanUp returns without throwing. A failed attempt leaves it
        // false, so cleanup is tried again on the next start.
        if (Options.RemovedLegacyInstallation)
            return;
        
        try
        {
            var cleanup = new CleanupOldInstallationService();
            cleanup.CleanUp();
            Options.RemovedLegacyInstallation = true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error during old installation cleanup");
        }
    }

    /// <summary>
    /// Matches by process name and skips this process's own id. Each kill has its own try, so one
    /// process that can't be killed doesn't stop the rest. The outer try covers listing the
    /// processes.
    /// </summary>
    private static void TryKillOtherGarnotecProcesses()
    {
        try
        {
            var currentGarnotecId = Environment.ProcessId;
            var garnotecs = System.Diagnostics.Process.GetProcessesByName("garnotec");
            foreach (var d in garnotecs)
            {
                if (d.Id == currentGarnotecId)
                    continue;

                try
                {
                    d.Kill();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not kill another garnotec process");
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while killing garnotec processes");
        }
    }

}
