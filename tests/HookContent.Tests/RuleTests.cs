/*
 * Starts the hook's services with a VLAN server that never answers and calls the handlers
 * directly. The tests check which packets and sockets fall through to the original Winsock call,
 * how the adapter table answers from the account id, how the overlay treats race labels that don't
 * fit, and how the stats file is parsed. Each test gets a fresh instance, and with it its own
 * HookConfig and service provider.
 */
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.HookedObjects;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.Services;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Hooks;
using GarnoTec.HookContent.WinSockets.Models;
using GarnoTec.HookContent.WinSockets.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static HookContent.Tests.VlanFixture;

namespace HookContent.Tests;

/// <summary>
/// The rules the jobs rest on, with a hook whose VLAN server never answers.
/// </summary>
public unsafe class RuleTests
{
    /// <summary>
    /// Returned by the fallback that Engine gives each handler engine, so getting it back means
    /// every handler passed the call on.
    /// </summary>
    private const int Original = -100;
    private readonly HookConfig _hookConfig = new();
    private readonly IServiceProvider _services;

    public RuleTests() => _services = EntryPoint.StartServices(_hookConfig, () => null, new NoVlanServer());

    /// <summary>
    /// Collects every registered handler of one kind into a FuncHookHandlerEngine whose fallback
    /// returns the given value.
    /// </summary>
    private FuncHookHandlerEngine<TArgs, TResult> Engine<THandler, TArgs, TResult>(TResult original) where THandler : IHookHandler<TArgs, TResult> =>
        new(_services.GetServices<THandler>().Cast<IHookHandler<TArgs, TResult>>().ToArray(), _ => original);

    [Fact]
    public void HostQueriesAndTheHooksOwnSocketsGoToTheRealSendTo()
    {
        var sendTo = Engine<ISendToHookHandler, SendToArgs, int>(Original);
        var socketService = _services.GetRequiredService<SocketService>();
        // Both sockets come from the socket service; only the second is marked as ignored, so that
        // socket must reach the real call whatever it sends.
        var (game, own) = (socketService.CreateSocket().SocketId, socketService.CreateSocket().SocketId);
        _services.GetRequiredService<HookIgnoredSocketsTrackerService>().Ignore(own);
        int Send(nint socket, byte[] data, AddressIP4 ip)
        {
            var to = Address(ip, 6112);
            fixed (byte* buffer = data)
                return sendTo.Handle(new SendToArgs { Socket = socket, Buf = (nint)buffer, Len = data.Length, To = &to });
        }

        // A two-byte broadcast starting 7, 1 passes to the real call, while one extra byte makes
        // the handler take it and report all 3 bytes sent. A two-byte unicast to 0x0200_0007 is
        // also taken, so only the short broadcast is passed on.
        Assert.Equal(Original, Send(game, [7, 1], AddressIP4.Broadcast));
        Assert.Equal(3, Send(game, [7, 1, 0], AddressIP4.Broadcast));
        Assert.Equal(2, Send(game, [7, 1], new AddressIP4(0x0200_0007)));
        // The ignored socket falls through even for an 8, 1 packet to the same address the game
        // socket used.
        Assert.Equal(Original, Send(own, [8, 1], new AddressIP4(0x0200_0007)));
    }

    [Fact]
    public void GetIpAddrTableAsksForRoomFallsBackToTheAccountIpAndElseToTheRealCall()
    {
        var getIpAddrTable = Engine<IGetIpAddrTableHookHandler, GetIpAddrTableArgs, int>(Original);
        var size = stackalloc uint[] { 50 };
        var table = stackalloc MIB_IPADDRTABLE[1];
        int Call() => getIpAddrTable.Handle(new GetIpAddrTableArgs { IpAddrTable = table, size = size });

        // Without an account id the handler leaves the call to the original.
        Assert.Equal(Original, Call());
        _hookConfig.AccountId = 300;
        Assert.Equal((122, 100u), (Call(), *size));
        Assert.Equal((0, "7.0.1.48"), (Call(), Communication.Stringify.IpAddress(table->firstEntry.Addr)));
    }

    [Fact]
    public void OverlayCutsLongRacesAndLeavesUnpaddedLabelsAndPlayersOfSeveralRaces()
    {
        // Each row pairs a name label with a race label; the overlay finds a player's race label
        // through the nick in the same row.
        Widget Row(string nick, string raceText, out Widget race) =>
            new() { Name = "row", Children = [Label("txtPlayerName", nick), race = Label("txtPlayerRace", raceText)] };
        // Row A's label holds only 15 spaces, so the 18-character "Chaos Space Marine" is cut to
        // 15. Row B has no padding and stays "Random". C appears twice in the stats with different
        // races, so its padded label is left as it was.
        var padding = new string(' ', 15);
        Widget.RootWidget = new Widget
        {
            Name = "root",
            Children = [Row("A", padding, out var cut), Row("B", "Random", out var unpadded), Row("C", "Random" + padding, out var several)]
        };
        var overlay = _services.GetRequiredService<RandomRaceDisplayerService>();

        overlay.LoadingScreenAppeared();
        overlay.TestStatsLuaFileClosed(new TestStatsLuaData
        {
            Players = [new() { Nick = "A", Race = "chaos_space_marine_race" }, new() { Nick = "B", Race = "ork_race" },
                new() { Nick = "C", Race = "ork_race" }, new() { Nick = "C", Race = "tau_race" }]
        });

        Assert.Equal(("Chaos Space Mar", "Random", "Random" + padding), (cut.Text, unpadded.Text, several.Text));
    }

    [Fact]
    public void TestStatsLuaGivesThePlayersAndTheWinnersTeam_OrMinusOneWithNoWinner()
    {
        // Three players: two on team 1 with final state 5 and one on team 0. The one with PHuman =
        // 0 is still listed among the players.
        const string finished = """
            GSGameStats = {
                Scenario = "2p_ash_valley",
                Duration = 733,
                Players = 3,
                player_0 = { PName = "Gabriel", PRace = "space_marine_race", PTeam = 1, PFnlState = 5, PHuman = 1, },
                player_1 = { PName = "Eliphas", PRace = "chaos_marine_race", PTeam = 0, PFnlState = 1, PHuman = 1, },
                player_2 = { PName = "Isador", PRace = "space_marine_race", PTeam = 1, PFnlState = 5, PHuman = 0, },
            }
            """;

        var data = TestStatsLuaReader.Read(finished);

        Assert.Equal([("Gabriel", "space_marine_race", 1), ("Eliphas", "chaos_marine_race", 0), ("Isador", "space_marine_race", 1)],
            data.Players.Select(p => (p.Nick, p.Race, p.Team)));
        // Team 1 wins here; once no player has final state 5, WinnerTeam becomes -1.
        Assert.Equal(1, data.WinnerTeam);
        Assert.Equal(-1, TestStatsLuaReader.Read(finished.Replace("PFnlState = 5", "PFnlState = 1")).WinnerTeam);
    }
}
