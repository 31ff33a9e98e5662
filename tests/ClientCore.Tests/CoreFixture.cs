/*
 * Builds one shared environment for the core tests and runs the core inside it. The constructor
 * finds the repository by walking up from the test binaries, points the XDG config and data
 * folders at a fresh temp root, and puts stubs/bin first on PATH. It then launches the newest
 * built GarnoTecServer.dll on ports 5190 and 5191. Start waits for that server, lays out the game
 * copy, clientsettings.json and options.txt, starts a process named garnotec, and only then
 * registers services and calls CoreBootstrap.Initialize. xUnit shares one instance across the
 * "core" collection, and Dispose kills both processes.
 */
using System.Diagnostics;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ClientCore.Tests;

/// <summary>
/// Starts the stand-in server (HTTP 5190, VLAN UDP 5191, apart from the UI tests' ports), a copy of
/// stubs/game, an older "garnotec" instance and an options file naming the game folder, then runs
/// the core as the program does: AddCoreServices, then Initialize. The app folder is under a temp
/// folder (XDG_CONFIG_HOME); stubs/bin (the wmic stand-in) goes first on PATH.
/// </summary>
public sealed class CoreFixture : IDisposable
{
    /// <summary>
    /// The GUID in the folder name keeps each run's files apart from leftovers of earlier runs.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "garnotec-core-tests-" + Guid.NewGuid().ToString("N"));
    public string GameDir { get; private set; }
    public Process OtherInstance { get; private set; }
    private readonly Process _server;

    public CoreFixture()
    {
        var repo = AppContext.BaseDirectory;
        // At the filesystem root GetDirectoryName returns null, so Path.Combine throws instead of
        // the loop running forever.
        while (!File.Exists(Path.Combine(repo, "stubs", "bin", "wmic")))
            repo = Path.GetDirectoryName(repo)!;
        // These variables are set before the core reads any path, which is why the test can expect
        // Config.GarnoTecFolder under Root/config.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("PATH", Path.Combine(repo, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        var server = Directory.GetFiles(Path.Combine(repo, "stubs", "GarnoTecServer", "bin"), "GarnoTecServer.dll", SearchOption.AllDirectories)
            .MaxBy(File.GetLastWriteTimeUtc)!;
        _server = Process.Start(new ProcessStartInfo("dotnet", [server, "5190", "5191"]) { RedirectStandardOutput = true })!;
        // If Start fails, the constructor throws and Dispose never runs, so the server is killed
        // here before rethrowing.
        try
        {
            Start(repo);
        }
        catch
        {
            _server.Kill();
            throw;
        }
    }

    private void Start(string repo)
    {
        using (var http = new HttpClient())
            Until(() => http.GetAsync("http://127.0.0.1:5190/api/OnlineState").ContinueWith(t => t.IsCompletedSuccessfully).Result, 30);

        GameDir = Path.Combine(Root, "game");
        foreach (var file in Directory.GetFiles(Path.Combine(repo, "stubs", "game"), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(GameDir, Path.GetRelativePath(Path.Combine(repo, "stubs", "game"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        var work = Directory.CreateDirectory(Path.Combine(Root, "work")).FullName;
        File.WriteAllText(Path.Combine(work, "clientsettings.json"),
            """{"ServerAddresses":{"ServerAddress":["http://127.0.0.1:5190/"],"VlanServerAddress":"127.0.0.1:5191"}}""");
        Directory.SetCurrentDirectory(work);

        var appFolder = Directory.CreateDirectory(Path.Combine(Root, "config", "GarnoTec")).FullName;
        // chatflash=False is a value the core did not write, so the options test can check that it
        // survives the core's rewrite of this file.
        File.WriteAllText(Path.Combine(appFolder, "options.txt"), $"ssloc={GameDir}\ndefssloc={GameDir}\nchatflash=False\n");
        File.Copy("/bin/sleep", Path.Combine(Root, "garnotec"));
        // A copy of sleep named garnotec stays alive for 300 s unless the core's startup stops it;
        // the options test expects it to exit within 5 s.
        OtherInstance = Process.Start(Path.Combine(Root, "garnotec"), "300");

        var services = new ServiceCollection();
        services.AddCoreServices();
        // These are added after AddCoreServices, so resolving a single IResourceService or
        // IUserCommunicationService returns these.
        services.AddSingleton<IResourceService, KeyResources>();
        services.AddSingleton<IUserCommunicationService, SilentUser>();
        DependencyInjector.Services = services.BuildServiceProvider(true);
        // Initialize runs last, once the files, working folder and provider are all in place.
        CoreBootstrap.Initialize();
    }

    /// <summary>
    /// The condition is checked before any sleep, so a condition that already holds returns at
    /// once. With seconds = 30 that is at most about 150 checks 200 ms apart, and one more check
    /// follows after the deadline before the throw.
    /// </summary>
    public static void Until(Func<bool> condition, int seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
                throw new TimeoutException("Condition not met in time");
            Thread.Sleep(200);
        }
    }

    public void Dispose()
    {
        _server.Kill();
        // The core's startup may already have ended this process, so it is killed only if still
        // running.
        if (!OtherInstance.HasExited)
            OtherInstance.Kill();
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
            // The core's loops may still be writing there; the temp folder is left.
        }
    }

    // What the UI provides: its strings by key, and a user who sees nothing.
    private sealed class KeyResources : IResourceService
    {
        /// <summary>
        /// Every typed resource comes back as default, and every string as its own key.
        /// </summary>
        public T Get<T>(string key) => default;
        public string GetString(string key) => key;
        public Stream GetResourceStream(string key) => Stream.Null;
    }

    private sealed class SilentUser : IUserCommunicationService
    {
        public Task ShowText(string title = "", string text = "") => Task.CompletedTask;
        public Task ShowTextWindow(string title = "", string text = "") => Task.CompletedTask;
        /// <summary>
        /// Every yes/no question is answered no, and the folder picker returns null.
        /// </summary>
        public Task<bool> ShowYesNoText(string title, string text) => Task.FromResult(false);
        public Task<string> ShowSoulstormDirPicker(string title) => Task.FromResult<string>(null);
        public void AttachProgressTask(ProgressTask progressTask) { }
    }
}

[CollectionDefinition("core")]
public class CoreCollection : ICollectionFixture<CoreFixture>;
