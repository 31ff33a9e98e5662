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
        Assert.True(core.OtherInstance.WaitForExit(5000));
        Assert.Equal(Path.Combine(core.Root, "config", "GarnoTec") + Path.DirectorySeparatorChar, Config.GarnoTecFolder);
        Assert.Equal(core.GameDir, Options.CurrentDir.Location);
        var written = File.ReadAllText(Config.OptionsPath);
        Assert.Contains("chatflash=False", written);
        Assert.Contains("removedlegacyinstallation=True", written);
        Assert.Contains($"defssloc={core.GameDir}", written);
    }

    [Fact]
    public async Task SignInGetsTheAccountOfThisMachinesHwid()
    {
        var auth = Di.Get<AuthorizationService>();
        CoreFixture.Until(() => auth.Token != null, 30);

        var hwid = Di.Get<IHwidProvider>().GenerateHwid();
        var cpuName = File.ReadLines("/proc/cpuinfo").First(l => l.StartsWith("model name")).Split(':')[1].Trim();
        Assert.StartsWith(cpuName, hwid.CpuIdentifier); // given by the wmic stand-in
        var again = await Server.hc.LoginByHwid(hwid.ToHWID());
        Assert.Equal(again.AccountId, auth.AccountId);
        Assert.Equal(again.Token, auth.Token);
    }

    [Fact]
    public void VlanKeepAliveIsAnsweredWithTheAccountsVirtualIp()
    {
        var worker = Di.Get<UdpConnectionServiceWorker>();
        var auth = Di.Get<AuthorizationService>();
        CoreFixture.Until(() => worker.LastReceived != TimeSpan.Zero && auth.AccountId != null, 30);

        Assert.Equal(VirtualIpConverter.FromAccountId(auth.AccountId!.Value), Di.Get<VlanServerConnectionStatus>().VirtualIp);
    }

    [Fact]
    public async Task LobbyUpdaterPostsTheOnlineStateAndInstallsTheDefaultMaps()
    {
        var updater = Di.Get<SoulstormLobbyInfoUpdater>();
        var state = await updater.GetNewLobbyInfoAsync().WaitAsync(TimeSpan.FromSeconds(30));
        var next = await updater.GetNewLobbyInfoAsync().WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(Version.IntVersion, state.version);
        Assert.Contains(next.onlinePlayers, p => p.name == "Commander"); // Profiles/Profile1/name.dat
        CoreFixture.Until(() => Options.CurrentDir.GameSettings.LastInstalledMapsUpdateTime == state.LastMapsUpdateTime, 60);
        var maps = await Di.Get<IMapsRepository>().GetMaps("default-map");
        Assert.NotEmpty(maps);
        foreach (var map in maps)
        {
            var content = await Di.Get<ModContentProvider>().GetByModDescriptionAsync(map.Mod);
            Assert.True((await Di.Get<ModificationVerifier>().Verify(Options.CurrentDir.MapsDir, content, true)).IsValid);
        }
        Assert.Contains(state.LastMapsUpdateTime.ToString(), File.ReadAllText(Options.CurrentDir.GarnotecSettingsPath));
    }

    [Fact]
    public async Task StatisticsServicePostsAFinishedGame()
    {
        CoreFixture.Until(() => Di.Get<AuthorizationService>().Token != null, 30);
        var rival = "Rival" + Guid.NewGuid().ToString("N")[..6];
        Directory.CreateDirectory(Path.Combine(core.GameDir, "Playback"));
        await File.WriteAllBytesAsync(Path.Combine(core.GameDir, "Playback", "temp.rec"), [1, 2, 3]);
        var game = new TestStatsLuaData
        {
            WinnerTeam = 0,
            Players = [new() { Nick = "Commander", Team = 0, Race = "space_marine_race" }, new() { Nick = rival, Team = 1, Race = "ork_race" }]
        };

        await Di.Get<StatisticsService>().TryHandleTestStatsLua(game, core.GameDir);

        var stats = await Server.hc.GetStatisticsList(new GetStatsRequest { TextContains = rival });
        Assert.Equal(1, Assert.Single(stats.Stats).Losses);
    }
}
