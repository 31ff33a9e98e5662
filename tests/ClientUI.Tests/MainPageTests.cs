/*
 * Exercises the main page's lobby, game filters and chat against a live server reached over HTTP
 * on a local port. A second HTTP client posts online states and chat messages as another player
 * would. Each test then polls the shared view models through WaitFor until the app's own
 * background fetch and messaging catch up. The filter test instead stops the background fetch and
 * feeds games straight through the weak-reference messenger, so its counts are fixed. View models
 * come from the shared container through Get, so filter flags and search text outlive a test, and
 * each test puts back what it changes.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Communication;
using Communication.DowPackets;
using Communication.Enums;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Api.Server;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.Client.UI.Views;
using GarnoTec.Client.UI.Views.Pages.Main;
using GarnoTec.Client.UI.Views.Pages.Main.Components;
using GarnoTec.Client.UI.Views.Windows.Main;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using Xunit;
using static ClientUI.Tests.TestSetup;

namespace ClientUI.Tests;

public class MainPageTests
{
    /// <summary>
    /// Another client of the stand-in server.
    /// </summary>
    private static readonly ServerHttpClient Other = new(new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5192/") });

    private static GameListComponentViewModel Games => Get<GameListComponentViewModel>();
    private static MainPageViewModel MainPage => Get<MainWindowViewModel>().Pages.OfType<MainPageViewModel>().Single();

    /// <summary>
    /// Switching away and back guarantees a change of CurrentPage even when the main page is
    /// already shown, so whatever reacts to page changes runs again.
    /// </summary>
    private static void ShowMainPage()
    {
        var vm = Get<MainWindowViewModel>();
        vm.CurrentPage = vm.Pages[1];
        vm.CurrentPage = vm.Pages[0];
    }

    /// <summary>
    /// Every game is FFA with empty map fields; mod defaults to empty and version to 1.0, which the
    /// filter test compares with the chosen folder's mod dxp2 at version 1.0.
    /// </summary>
    private static GameModel Game(string name, GameModelType type, string mod = "", bool password = false, int? time = null, string version = "1.0") =>
        new("FFA", name, password, "", new DummyLocalizedText(""), type, mod, version, time);

    [AvaloniaFact]
    public void Lobby_ListsTheServersRoomsGamesAndPlayers_AndSearchNarrowsThem()
    {
        ShowMainPage();
        // A random suffix keeps this host's name unique, so entries left on the server by earlier
        // runs can't satisfy the waits.
        var host = "Host" + Guid.NewGuid().ToString("N")[..6];
        using var posting = new CancellationTokenSource();
        // A host in a room (the server leaves its map and mod empty) and two players in a game, as their launchers post them.
        _ = Task.Run(async () =>
        {
            // Reposting every second until cancelled keeps both players online for however long
            // the waits below take.
            while (!posting.IsCancellationRequested)
            {
                await Other.UpdateOnlineState(new PlayerInfo(host, false, null) { LobbyInfo = new LobbyInfo { GameMode = GameMode.Ffa, HostRoomUid = Guid.NewGuid() } });
                await Other.UpdateOnlineState(new PlayerInfo("Alice", true, null)
                {
                    inGameInfo = new InGameInfo { gameTime = 4800, MapName = "2p Ash Valley", players = [new() { playerName = "Alice", team = 0 }, new() { playerName = "Bob", team = 1 }] }
                });
                await Task.Delay(1000);
            }
        });
        var players = Get<PlayersListComponentViewModel>();

        WaitFor(() => Games.GamesSource.Items.Any(g => g.GameName == host) && Games.GamesSource.Items.Any(g => g.GameName == "Alice, Bob")
                      && players.PlayersSource.Items.Any(p => p.Name == host));
        var game = Games.GamesSource.Items.Single(g => g.GameName == "Alice, Bob");
        // A gameTime of 4800 shows as 00:10:00, so the clock is gameTime divided by 8 in seconds
        // (4800 / 8 = 600 s), and two players on different teams give the mode 1x1.
        Assert.Equal(("1x1", "00:10:00", GameModelType.InProgress), (game.GameMode, game.GameProcessStatus.Value, game.Type));

        // Search filters only while SearchChecked is on; the lower-case query still matches the
        // map "2p Ash Valley", leaving just the in-progress game.
        Games.SearchChecked = true;
        MainPage.SearchText = "ash valley";
        WaitFor(() => Games.GamesSource.Items.Select(g => g.GameName).SequenceEqual(["Alice, Bob"]));
        // The host's name narrows the player list to that host and the game list to one game.
        MainPage.SearchText = host.ToLower();
        WaitFor(() => players.PlayersSource.Items.Select(p => p.Name).SequenceEqual([host]) && Games.GamesCount == 1);
        // Search and posting are reset because the view models and server are shared with later
        // tests.
        MainPage.SearchText = "";
        Games.SearchChecked = false;
        posting.Cancel();
    }

    [AvaloniaFact]
    public void GameFilters_DropLockedRoomsAndRoomsOfModsOrVersionsNotInstalled_AndSortingKeepsRoomsAboveGames()
    {
        ShowMainPage();
        // The server's lists stay out of this one; a game folder (its DXP2.module: dxp2, version 1.0) is chosen.
        var runner = Get<BackgroundTaskRunner<ReceiveGameInfoTask, PageChangedTaskCondition<MainPageViewModel>>>();
        // Cancelling the runner stops the periodic server fetch, so only the GamesMessage below
        // fills the list; RunForever(0, 3000) at the end starts it again.
        runner.Cancel();
        PickerDouble.NextPickedFolder = NewGameFolder();
        Get<FooterComponentViewModel>().AddLocation().GetAwaiter().GetResult();
        // Six games arrive: five rooms and one started game.
        WeakReferenceMessenger.Default.Send(new GamesMessage(
            [Game("b open", GameModelType.Room, "dxp2"), Game("a locked", GameModelType.Room, password: true),
             Game("c other mod", GameModelType.Room, "othermod"), Game("d open", GameModelType.Room), Game("e other version", GameModelType.Room, "DXP2", version: "1.1")],
            [Game("0 started", GameModelType.InProgress, time: 80)]));
        WaitFor(() => Games.GamesCount == 6);

        // FilterByOpened drops the password room: 6 becomes 5.
        Games.FilterByOpened = true;
        WaitFor(() => Games.GamesCount == 5);
        // FilterByMod drops the othermod room (5 to 4) while rooms with no mod stay; the flag is
        // also written to the UI state file as ByMod.
        Games.FilterByMod = true;
        WaitFor(() => Games.GamesCount == 4 && File.ReadAllText(Config.UiStatePath).Contains("\"ByMod\":true"));
        // FilterByVersion drops "e other version" (1.1 against the folder's 1.0): 4 becomes 3. Its
        // mod DXP2 had passed the mod filter against dxp2, so that comparison ignores case.
        Games.FilterByVersion = true;
        WaitFor(() => Games.GamesCount == 3);
        ((ITreeDataGridSource)Games.GamesSource).SortBy(Games.GamesSource.Columns[1], ListSortDirection.Ascending);
        // Three games remain but there are four rows: an empty-named row sits between rooms and
        // started games. Sorting by the second column reorders only the rooms, while that row and
        // the started game keep their places.
        Assert.Equal(["b open", "d open", "", "0 started"], Games.GamesSource.Rows.Select(r => ((GameModel)r.Model).GameName));
        ((ITreeDataGridSource)Games.GamesSource).SortBy(Games.GamesSource.Columns[1], ListSortDirection.Descending);
        Assert.Equal(["d open", "b open", "", "0 started"], Games.GamesSource.Rows.Select(r => ((GameModel)r.Model).GameName));

        // Filters are cleared in reverse order, the count climbing back to 6 at each step.
        Games.FilterByVersion = false;
        WaitFor(() => Games.GamesCount == 4);
        Games.FilterByMod = false;
        WaitFor(() => Games.GamesCount == 5);
        Games.FilterByOpened = false;
        WaitFor(() => Games.GamesCount == 6);
        runner.RunForever(0, 3000);
    }

    [AvaloniaFact]
    public void Chat_ShowsOthersMessagesWithTheChatSoundOn_AndSendsWhatIsTypedInTheBox()
    {
        var window = App.MainWindow;
        window.Show();
        var chat = Get<ChatComponentViewModel>();
        // Both sound flags are on so that the second message reaches the alert path.
        Options.MasterSound = Options.ChatSound = true;
        var id = Guid.NewGuid().ToString("N")[..6];
        // The first batch only fills the list; the second alerts (the sound) on the UI thread.
        foreach (var text in new[] { "first " + id, "second " + id })
        {
            // Running the send on the thread pool keeps its awaits off the UI thread's
            // synchronization context, which GetResult blocks here.
            Task.Run(() => Other.SendChatMessage(new ClientChatMessage("Rival", text, null))).GetAwaiter().GetResult();
            WaitFor(() => chat.ChatMessages.Any(m => m.Text == text && m.Author == "Rival"));
        }

        ShowMainPage();
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        var view = window.GetVisualDescendants().OfType<ChatComponent>().Single();
        view.GetVisualDescendants().OfType<TextBox>().Single().Text = "mine " + id;
        // The send button is taken as the last Button inside the chat view.
        var send = view.GetVisualDescendants().OfType<Button>().Last();
        send.Command!.Execute(send.CommandParameter);

        // Own messages carry the latest player name read for the game, or "Default Player" when
        // none was read.
        var nickname = Get<SoulstormNicknameProvider>().LatestPlayerName ?? "Default Player";
        WaitFor(() => chat.ChatMessages.Any(m => m.Text == "mine " + id && m.Author == nickname));
        // The text box is emptied once the message is sent.
        Assert.Equal("", chat.SendMessageText);
    }
}
