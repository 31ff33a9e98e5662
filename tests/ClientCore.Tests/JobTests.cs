/*
 * Drives the client core end to end through the shared CoreFixture. Each test resolves services
 * through Di and polls with CoreFixture.Until while the loops started by CoreBootstrap.Initialize
 * talk to the test server. Options, the current game folder and the services are process-wide, so
 * the launcher test restores the current folder in finally and clears Config.Patch12Folder before
 * using it. The helpers copy the game folder, find a game process by its working folder through
 * /proc, and write a minimal PE file that imports steam_api.dll.
 */
using Communication;
using Communication.RESTAPI;
using GarnoTec.Api.VLANServer;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Mods;
using GarnoTec.ClientCore.Repositories;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;
using GarnoTec.Client.ClientHookCommon.Models;
using Xunit;

namespace ClientCore.Tests;

/// <summary>
/// The jobs of the client core, run from CoreBootstrap against the stand-in server.
/// </summary>
[Collection("core")]
public class JobTests(CoreFixture core)
{
    [Fact]
    public void StartUpStopsOtherInstancesAndKeepsTheOptionsInTheAppFolder()
    {
        // True only if the garnotec process, started to run for 300 s, ended within 5 s of the
        // test starting.
        Assert.True(core.OtherInstance.WaitForExit(5000));
        // The folder is expected with a trailing separator.
        Assert.Equal(Path.Combine(core.Root, "config", "GarnoTec") + Path.DirectorySeparatorChar, Config.GarnoTecFolder);
        Assert.Equal(core.GameDir, Options.CurrentDir.Location);
        var written = File.ReadAllText(Config.OptionsPath);
        Assert.Contains("chatflash=False", written);
        // The fixture's options.txt has no such line, so its presence shows the core saved the
        // file again.
        Assert.Contains("removedlegacyinstallation=True", written);
        Assert.Contains($"defssloc={core.GameDir}", written);
    }

    [Fact]
    public async Task SignInGetsTheAccountOfThisMachinesHwid()
    {
        var auth = Di.Get<AuthorizationService>();
        // Waits until the core has signed in before comparing.
        CoreFixture.Until(() => auth.Token != null, 30);

        // A second sign-in with the hwid produced the same way must give back the same account and
        // token.
        var again = await Server.hc.LoginByHwid(Di.Get<IHwidProvider>().GenerateHwid().ToHWID());
        Assert.Equal(again.AccountId, auth.AccountId);
        Assert.Equal(again.Token, auth.Token);
    }

    [Fact]
    public void VlanKeepAliveIsAnsweredWithTheAccountsVirtualIp()
    {
        var worker = Di.Get<UdpConnectionServiceWorker>();
        var auth = Di.Get<AuthorizationService>();
        // Both are needed: LastReceived stays zero until a packet comes back, and the expected
        // address is derived from AccountId.
        CoreFixture.Until(() => worker.LastReceived != TimeSpan.Zero && auth.AccountId != null, 30);

        Assert.Equal(VirtualIpConverter.FromAccountId(auth.AccountId!.Value), Di.Get<VlanServerConnectionStatus>().VirtualIp);
    }

    [Fact]
    public async Task LobbyUpdaterPostsTheOnlineStateAndInstallsTheDefaultMaps()
    {
        var updater = Di.Get<SoulstormLobbyInfoUpdater>();
        var state = await updater.GetNewLobbyInfoAsync().WaitAsync(TimeSpan.FromSeconds(30));
        // The second call's result, not the first, is the one checked for the local profile's
        // player.
        var next = await updater.GetNewLobbyInfoAsync().WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(Version.IntVersion, state.version);
        Assert.Contains(next.onlinePlayers, p => p.name == "Commander"); // Profiles/Profile1/name.dat
        // Polls up to 60 s until the installed-maps time matches the server's, which marks the map
        // update as done.
        CoreFixture.Until(() => Options.CurrentDir.GameSettings.LastInstalledMapsUpdateTime == state.LastMapsUpdateTime, 60);
        var maps = await Di.Get<IMapsRepository>().GetMaps("default-map");
        Assert.NotEmpty(maps);
        foreach (var map in maps)
        {
            var content = await Di.Get<ModContentProvider>().GetByModDescriptionAsync(map.Mod);
            // Each default map's files under MapsDir must match its content listing.
            Assert.True((await Di.Get<ModificationVerifier>().Verify(Options.CurrentDir.MapsDir, content, true)).IsValid);
        }
        // The same timestamp must also be persisted in the settings file.
        Assert.Contains(state.LastMapsUpdateTime.ToString(), File.ReadAllText(Options.CurrentDir.GarnotecSettingsPath));
    }

    [Fact]
    public async Task AMatchTheGameWritesIntoTestStatsLuaIsPostedWithItsWinnerAndReplay()
    {
        CoreFixture.Until(() => Di.Get<AuthorizationService>().Token != null, 30);
        // Six hex characters of a new GUID make the names unique, so stats left on the server by
        // earlier runs don't match the search.
        var id = Guid.NewGuid().ToString("N")[..6];
        Directory.CreateDirectory(Path.Combine(core.GameDir, "Playback"));
        // A temp.rec in Playback gives the match a replay to send with it.
        await File.WriteAllBytesAsync(Path.Combine(core.GameDir, "Playback", "temp.rec"), [1, 2, 3]);
        await File.WriteAllTextAsync(Path.Combine(core.GameDir, "Profiles", "Profile1", "testStats.Lua"), $$"""
            GSGameStats = {
                Scenario = "2p_ash_valley",
                Duration = 733,
                Players = 2,
                player_0 = { PName = "Winner{{id}}", PRace = "space_marine_race", PTeam = 0, PFnlState = 5, PHuman = 1, },
                player_1 = { PName = "Rival{{id}}", PRace = "ork_race", PTeam = 1, PFnlState = 1, PHuman = 1, },
            }
            """);

        List<GetStatsResponsePlayerStats> stats = null;
        // Polls up to 40 s until exactly the two players of this match are listed; stats is
        // captured so the last result can be checked below.
        CoreFixture.Until(() => (stats = Server.hc.GetStatisticsList(new GetStatsRequest { TextContains = id }).Result.Stats).Count == 2, 40);
        // Single also fails if a name has more than one record. Winner expects one victory and no
        // losses; Rival expects the reverse.
        Assert.Equal((1, 0), stats.Where(s => s.Nickname == "Winner" + id).Select(s => (s.Victories, s.Losses)).Single());
        Assert.Equal((0, 1), stats.Where(s => s.Nickname == "Rival" + id).Select(s => (s.Victories, s.Losses)).Single());
    }

    [Fact]
    public async Task LauncherStartsTheGameInItsFolderWithItsRunOptions_AndPatch12ForTheSteamBuild()
    {
        var launcher = Di.Get<SoulstormLauncherService>();
        try
        {
            var plain = MadeCurrent(CopyOfGame("launch-plain"));
            plain.GameSettings.SsRunOptions.Window = true;
            plain.GameSettings.SsRunOptions.ExtraOptionsText = "-extra";
            // Set, yet expected to add nothing to the arguments checked below.
            plain.GameSettings.SsRunOptions.LaaPatch = true; // can't be told for the stand-in executable, which starts as it is
            await launcher.LaunchSoulstorm("mymod", false, plain);
            Stop(Started(plain.Location));
            // The expected arguments put -window first and the extra text just before -modname.
            Assert.Equal("-window -nomovies -extra -modname mymod", File.ReadAllText(Path.Combine(plain.Location, "launch-arguments.txt")).Trim());

            // The Steam build (1.3) is started as the 1.2 executable of patch 1.2, which the first Play installs
            // from the server and starts (the server's sample file can't run here).
            var steam = CopyOfGame("launch-steam");
            // Overwriting Soulstorm.exe with the PE below is what makes the copy count as the
            // Steam build, as the next assert checks.
            WriteSteamBuildExe(Path.Combine(steam, "Soulstorm.exe"));
            if (Directory.Exists(Config.Patch12Folder)) // a rule test's 1.2 executable
                Directory.Delete(Config.Patch12Folder, true);
            var steamDir = MadeCurrent(steam);
            Assert.True(steamDir.IsSteam);
            // With no 1.2 executable present beforehand, the first launch must fail to start a
            // process.
            await Assert.ThrowsAsync<System.ComponentModel.Win32Exception>(() => launcher.LaunchSoulstorm("dxp2", false, steamDir));
            // Copying the runnable game executable in as Patch12Exe lets the second launch start
            // it.
            File.Copy(Path.Combine(core.GameDir, "Soulstorm.exe"), Config.Patch12Exe, true);
            await launcher.LaunchSoulstorm("dxp2", false, steamDir);
            Stop(Started(steam));
            // The Steam copy's run options were left untouched, so no -window appears.
            Assert.Equal("-nomovies -modname dxp2", File.ReadAllText(Path.Combine(steam, "launch-arguments.txt")).Trim());
        }
        finally
        {
            // Runs even on failure, so later tests see the fixture's folder as current again.
            Options.SetCurrentDir(core.GameDir);
        }
    }

    /// <summary>
    /// The folder added and chosen as the footer's list does.
    /// </summary>
    private static SoulstormDirModel MadeCurrent(string folder)
    {
        // dontSave keeps these test folders out of the options file the startup test reads.
        Options.TryAddSoulstormLocation(folder, dontSave: true);
        Options.SetCurrentDir(folder);
        return Options.CurrentDir;
    }

    private string CopyOfGame(string name)
    {
        // File.Copy throws if the target exists, so each name can be used only once per run.
        var copy = Path.Combine(core.Root, name);
        foreach (var file in Directory.GetFiles(core.GameDir, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(copy, Path.GetRelativePath(core.GameDir, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        return copy;
    }

    /// <summary>
    /// The game process started in the folder, as the launcher's process queries see it.
    /// </summary>
    private static System.Diagnostics.Process Started(string folder)
    {
        System.Diagnostics.Process game = null;
        bool InFolder(System.Diagnostics.Process p)
        {
            // The comparison is exact string equality on the /proc cwd link, which works because
            // the folders here are absolute paths built from Root. Processes that vanish or can't
            // be read count as elsewhere.
            try { return new DirectoryInfo($"/proc/{p.Id}/cwd").LinkTarget == folder; }
            catch (IOException) { return false; }
        }
        CoreFixture.Until(() => (game = ProcessQueryCacheService.Instance.GetProcesses("Soulstorm", 0).FirstOrDefault(InFolder)) != null, 10);
        return game;
    }

    /// <summary>
    /// Stops the game, and asks again so that the core's loops no longer see it.
    /// </summary>
    private static void Stop(System.Diagnostics.Process game)
    {
        game.Kill();
        game.WaitForExit();
        // Waits up to 10 s, since the query cache can still list the killed process for a while.
        CoreFixture.Until(() => ProcessQueryCacheService.Instance.GetProcesses("Soulstorm", 0).All(p => p.Id != game.Id), 10);
    }

    /// <summary>
    /// A minimal Windows executable (PE32) whose import table names steam_api.dll, as the Steam build's does.
    /// </summary>
    internal static void WriteSteamBuildExe(string path)
    {
        // The first 0x200 bytes hold the headers and the second 0x200 the one section's raw data,
        // matching the file alignment and raw size written below.
        var pe = new byte[0x400];
        void U16(int at, int value) => BitConverter.GetBytes((ushort)value).CopyTo(pe, at);
        void U32(int at, int value) => BitConverter.GetBytes(value).CopyTo(pe, at);
        U16(0, 0x5A4D); U32(0x3C, 0x40);                                  // "MZ", where the PE header is
        U32(0x40, 0x4550); U16(0x44, 0x14C); U16(0x46, 1);                // "PE", i386, one section
        U16(0x54, 0xE0); U16(0x56, 0x102);                                // optional header size; 32-bit executable
        const int opt = 0x58;
        U16(opt, 0x10B); U32(opt + 32, 0x1000); U32(opt + 36, 0x200);     // PE32; section and file alignment
        U32(opt + 56, 0x2000); U32(opt + 60, 0x200); U32(opt + 92, 16);   // image and headers size; 16 directories
        U32(opt + 104, 0x1000); U32(opt + 108, 40);                       // the import directory
        System.Text.Encoding.ASCII.GetBytes(".idata").CopyTo(pe, 0x138);  // its section: at 0x1000 in memory, 0x200 in the file
        U32(0x138 + 8, 0x200); U32(0x138 + 12, 0x1000); U32(0x138 + 16, 0x200); U32(0x138 + 20, 0x200);
        // The name RVA sits 12 bytes into the descriptor; 0x1040 is 0x40 past the section's memory
        // address 0x1000, and the section starts at file offset 0x200, so the name lands at 0x240.
        U32(0x200 + 12, 0x1040);                                          // one import descriptor, naming...
        System.Text.Encoding.ASCII.GetBytes("steam_api.dll").CopyTo(pe, 0x240);
        File.WriteAllBytes(path, pe);
    }
}
