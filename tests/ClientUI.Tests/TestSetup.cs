using System.Diagnostics;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Xunit;
using GarnoTec.Client.UI;
using GarnoTec.Client.UI.Views;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(ClientUI.Tests.TestSetup))]
// One application and one set of services for all tests, as in the program: its loops (lobby, chat,
// maps) and static state (options, messenger) are the process's, so a new app per test would leave
// the old ones running against the new one.
[assembly: Avalonia.Headless.AvaloniaTestIsolation(Avalonia.Headless.AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ClientUI.Tests;

/// <summary>
/// The program's services as Program joins them (GUI mode), under a headless Avalonia app; the
/// settings folder is a temp folder, and game folders are temp copies of stubs/game.
/// </summary>
public static class TestSetup
{
    public static readonly string Root = Directory.CreateTempSubdirectory("clientui-tests").FullName;

    /// <summary>
    /// As the README's start command: stubs/bin (cmd.exe, wmic) on PATH, and the stand-in server
    /// (HTTP 5192, VLAN UDP 5193, apart from the other tests' ports), named by a clientsettings.json
    /// in the working folder.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTempSettingsFolderAndStandIns()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
        Environment.SetEnvironmentVariable("PATH", RepoPath("stubs/bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        var server = Directory.GetFiles(RepoPath("stubs/GarnoTecServer/bin"), "GarnoTecServer.dll", SearchOption.AllDirectories).MaxBy(File.GetLastWriteTimeUtc)!;
        var process = Process.Start(new ProcessStartInfo("dotnet", [server, "5192", "5193"]) { RedirectStandardOutput = true })!;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => process.Kill();
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Root, "work")).FullName);
        File.WriteAllText("clientsettings.json", """{"ServerAddresses":{"ServerAddress":["http://127.0.0.1:5192/"],"VlanServerAddress":"127.0.0.1:5193"}}""");
        using var http = new HttpClient();
        for (var i = 0; i < 150 && !http.GetAsync("http://127.0.0.1:5192/api/OnlineState").ContinueWith(t => t.IsCompletedSuccessfully).Result; i++)
            Thread.Sleep(200);
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        var services = new ServiceCollection();
        services.AddCoreServices();
        services.AddUiServices();
        services.AddSingleton<IUserCommunicationService, PickerDouble>();
        DependencyInjector.Services = services.BuildServiceProvider(true);
        // As CoreBootstrap.Initialize does at the program's start; its background services stay off here.
        Directory.CreateDirectory(Config.GarnoTecFolder);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    public static string RepoPath(string relative)
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "GarnoTec.sln"))) dir = Path.GetDirectoryName(dir)!;
        return Path.Combine(dir, relative);
    }

    /// <summary>
    /// A fresh copy of the stand-in game folder.
    /// </summary>
    public static string NewGameFolder()
    {
        var target = Path.Combine(Root, "game" + Guid.NewGuid().ToString("N")[..8]);
        var source = RepoPath("stubs/game");
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        foreach (var dir in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(target, Path.GetRelativePath(source, dir)));
        return target;
    }

    public static T Get<T>() where T : notnull => Di.Get<T>();

    /// <summary>
    /// Runs the UI thread's queued work until the condition holds (10 s at most).
    /// </summary>
    public static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Thread.Sleep(50);
        }
        Assert.True(condition());
    }
}
