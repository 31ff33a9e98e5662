/*
 * Tests the main window's shell: its tab pages, the profiles list, the footer's folder, mod and
 * launch handling, the run-options flyout, progress and info cards, the tray menu and the -nogui
 * console mode. Most tests add a fresh game folder through AddGameFolder, whose callback can write
 * extra files before the footer reads the folder. The footer and other view models are shared
 * singletons, so each added folder stays current for later tests. One test builds its own footer
 * with ActivatorUtilities to see how a new instance starts, and the console test runs the app as a
 * child process with its own config folder.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GarnoTec.Api.VLANServer;
using GarnoTec.Client.UI.Models;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views;
using GarnoTec.Client.UI.Views.Pages.Main.Components;
using GarnoTec.Client.UI.Views.Windows.Main;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using static ClientUI.Tests.TestSetup;

namespace ClientUI.Tests;

public class ShellTests
{
    private static FooterComponentViewModel Footer => Get<FooterComponentViewModel>();

    /// <summary>
    /// A module text the footer treats as playable; a module with Playable = 0 is left out.
    /// </summary>
    private const string PlayableMod = "[global]\nUIName = My Mod\nPlayable = 1\n";

    /// <summary>
    /// Adds a fresh copy of stubs/game through the footer's add button (the picker answers with it).
    /// </summary>
    private static string AddGameFolder(Action<string>? prepare = null)
    {
        var folder = NewGameFolder();
        // prepare runs before the folder is picked, so its files are there when the footer reads
        // the folder.
        prepare?.Invoke(folder);
        PickerDouble.NextPickedFolder = folder;
        Footer.AddLocation().GetAwaiter().GetResult();
        return folder;
    }

    [AvaloniaFact]
    public void MainWindow_OpensWithItsShellAndShowsEachPage()
    {
        var window = App.MainWindow;
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var vm = (MainWindowViewModel)window.DataContext!;
        var tabs = window.GetVisualDescendants().OfType<TabControl>().First();

        // Five tabs; each page's view type name is its view model's type name without "ViewModel".
        Assert.Equal(5, tabs.ItemCount);
        Assert.Single(window.GetVisualDescendants().OfType<ProfilesComponent>());
        Assert.Single(window.GetVisualDescendants().OfType<FooterComponent>());
        foreach (var page in vm.Pages)
        {
            vm.CurrentPage = page;
            Dispatcher.UIThread.RunJobs();
            var shown = tabs.GetVisualDescendants().OfType<UserControl>().First(c => c.DataContext == page);
            Assert.Equal(page.GetType().Name.Replace("ViewModel", ""), shown.GetType().Name);
        }
    }

    [AvaloniaFact]
    public void Profiles_ListTheChosenFolderProfiles_AndChoosingOneSetsIt()
    {
        var folder = AddGameFolder(f =>
            File.WriteAllText(Directory.CreateDirectory(Path.Combine(f, "Profiles", "Profile2")).FullName + "/name.dat", "Second"));
        var profiles = Get<ProfilesComponentViewModel>();

        Assert.Equal(["Commander", "Second"], profiles.Profiles.Select(p => p.Name).Order());
        Assert.Equal("Commander", profiles.CurrentProfile.Name);
        profiles.CurrentProfile = profiles.Profiles.Single(p => p.Name == "Second");
        // Choosing a profile writes its folder name to the game's Local.ini.
        Assert.Contains("playerprofile=Profile2", File.ReadAllText(Path.Combine(folder, "Local.ini")));
    }

    [AvaloniaFact]
    public void Footer_AddsAndChoosesGameFolders_AndListsTheFolderMods()
    {
        // A folder without the game is refused with an Error card naming its path and is not added
        // to Locations.
        var notGame = Directory.CreateDirectory(Path.Combine(Root, "notgame")).FullName;
        PickerDouble.NextPickedFolder = notGame;
        Footer.AddLocation().GetAwaiter().GetResult();
        Assert.Contains(Get<ProgressTasksComponentViewModel>().InfoTasks,
            t => t.PriorityTag == "Error" && t.Title.Value.Contains(notGame));
        Assert.DoesNotContain(notGame, Footer.Locations);

        var first = AddGameFolder(f => File.WriteAllText(Path.Combine(f, "MyMod.module"), PlayableMod));
        var second = AddGameFolder();
        // A newly added folder becomes the selected one; selecting the first makes it current and
        // lists its mods, the base game first, then My Mod.
        Assert.Equal(second, Footer.SelectedLocation);
        Footer.SelectedLocation = first;

        Assert.Equal(first, Options.CurrentDir!.Location);
        Assert.Contains(second, Footer.Locations);
        Assert.Equal(["Dawn of War - Soulstorm", "My Mod"], Footer.Mods.Select(m => m.UiName));
    }

    [AvaloniaFact]
    public void Footer_ShowsServerOnlineOnceTheKeepAliveIsAnswered_AndThePlayersCount()
    {
        var vm = Get<MainWindowViewModel>();
        vm.CurrentPage = vm.Pages[1];
        vm.CurrentPage = vm.Pages[0];
        // The UDP worker is started directly; IsServerAlive turns true once its keep-alive is
        // answered.
        _ = Get<UdpConnectionServiceWorker>().StartAsync(CancellationToken.None);
        WaitFor(() => Footer.IsServerAlive);

        // The shown count must match the online players in the latest lobby info.
        WaitFor(() => Footer.PlayersCount > 0 && Footer.PlayersCount == Get<SoulstormLobbyInfoUpdater>().LatestLobbyInfo?.onlinePlayers.Length);
        // Toggling the list is mirrored in the players list view model and saved in the UI state.
        Footer.IsPlayersListOpen = !Footer.IsPlayersListOpen;
        Assert.Equal(Footer.IsPlayersListOpen, Get<PlayersListComponentViewModel>().PlayersOpened);
        Assert.Equal(Footer.IsPlayersListOpen, UiState.Load().PlayersOpened);
    }

    [AvaloniaFact]
    public void RunOptionsFlyout_ReadsAndWritesTheFolderRunOptions()
    {
        var folder = AddGameFolder();
        var flyout = Footer.LaunchOptions;
        // The flyout writes straight to the folder's run options, which a new SoulstormDirModel
        // reads back; adding another folder loads that folder's values, so Window reads false.
        flyout.Window = true;
        flyout.PatchLargeAddressAware = false;

        var saved = new SoulstormDirModel(folder).GameSettings.SsRunOptions;
        Assert.True(saved.Window);
        Assert.False(saved.LaaPatch);
        AddGameFolder();
        Assert.False(flyout.Window);
    }

    [AvaloniaFact]
    public void ProgressAndInfoCards_AppearForARunningTaskAndAnError()
    {
        var window = App.MainWindow;
        window.Show();
        var tasks = Get<ProgressTasksComponentViewModel>();
        var release = new TaskCompletionSource();
        // An error card and a progress task at once; the task reports 1 of 2 and then waits on
        // release, so it stays listed until SetResult.
        tasks.AttachInfoTask(InfoTask.Error(new LocalizedText(Get<IResourceService>(), "Error.LaunchFailed")));
        tasks.AttachProgressTask(ProgressTask.Run(async listener =>
        {
            listener.Report("Working", maxProgress: 2, currentProgress: 1);
            await release.Task;
        }));

        WaitFor(() => tasks.ProgressTasks.FirstOrDefault()?.Operation == "Working");
        // The card's title is the English text for Error.LaunchFailed.
        Assert.Equal("The game could not be started", tasks.InfoTasks[0].Title.Value);
        Assert.True(window.GetVisualDescendants().OfType<ProgressTasksComponent>().Single().IsEffectivelyVisible);
        release.SetResult();
        WaitFor(() => tasks.ProgressTasks.Count == 0);
    }

    [AvaloniaFact]
    public void TrayMenu_ShowsAndHidesTheWindowThroughAppViewModel()
    {
        var window = App.MainWindow;
        window.Show();
        // The tray menu's middle item toggles the window's visibility each time it runs.
        var menu = TrayIcon.GetIcons(Application.Current!)!.Single().Menu!.Items.OfType<NativeMenuItem>().ToList();

        Assert.Equal(["Play", "Show / Hide", "Exit"], menu.Select(i => i.Header));
        menu[1].Command!.Execute(null);
        Assert.False(window.IsVisible);
        menu[1].Command!.Execute(null);
        Assert.True(window.IsVisible);
    }

    [Fact]
    public void NoGui_StartsTheCoreServicesAndRunsTheConsoleUntilAKey()
    {
        var config = Directory.CreateDirectory(Path.Combine(Root, "nogui")).FullName;
        // Runs the built app through dotnet with -nogui; XDG_CONFIG_HOME sends its config and log
        // into a private folder.
        var psi = new ProcessStartInfo("dotnet", [typeof(App).Assembly.Location, "-nogui"])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory
        };
        psi.Environment["XDG_CONFIG_HOME"] = config;
        using var program = Process.Start(psi)!;
        // One key on standard input, then closing it, ends the console run.
        program.StandardInput.Write("x");
        program.StandardInput.Close();
        // Reading all of standard output before WaitForExit keeps a full pipe from stalling the
        // child.
        var output = program.StandardOutput.ReadToEnd();

        Assert.True(program.WaitForExit(60_000));
        Assert.Equal(0, program.ExitCode);
        Assert.Contains("CONSOLE", output);
        // Exactly one log file is expected in the app's subfolder of the config folder.
        var log = File.ReadAllText(Directory.GetFiles(Path.Combine(config, "GarnoTec"), "*.log").Single());
        Assert.Contains("ServerGc:", log);
        Assert.Contains("GarnoTec is in CONSOLE mode", log);
    }

    [AvaloniaFact]
    public void Footer_KeepsTheChosenModWhereTheFolderHasIt_ElseVanilla_AndOffersOnlyPlayableMods()
    {
        // The Tools module has Playable = 0 and is left out; mymod stays chosen on a folder that
        // also has it and falls back to vanilla on one that doesn't.
        AddGameFolder(f =>
        {
            File.WriteAllText(Path.Combine(f, "MyMod.module"), PlayableMod);
            File.WriteAllText(Path.Combine(f, "Tools.module"), "UIName = Tools\nPlayable = 0\n");
        });
        Assert.DoesNotContain(Footer.Mods, m => m.FileName == "tools");
        Footer.SelectedMod = Footer.Mods.Single(m => m.FileName == "mymod");

        AddGameFolder(f => File.WriteAllText(Path.Combine(f, "MyMod.module"), PlayableMod));
        Assert.Equal("mymod", Footer.SelectedMod.FileName);
        AddGameFolder();
        Assert.True(Footer.SelectedMod.IsVanilla);
    }

    [AvaloniaFact]
    public void Footer_StartsOnTheCurrentFolder_AndLaunchNeedsAModAndNoLaunchRunning()
    {
        var folder = AddGameFolder();
        // A footer newly built from the container starts on the current folder and can launch.
        var fresh = ActivatorUtilities.CreateInstance<FooterComponentViewModel>(DependencyInjector.Services);
        Assert.Equal(folder, fresh.SelectedLocation);
        Assert.True(fresh.CanLaunch);

        // Launching needs a selected mod and no launch already running.
        fresh.SelectedMod = null;
        Assert.False(fresh.CanLaunch);
        fresh.SelectedMod = fresh.Mods[0];
        fresh.IsLaunching = true;
        Assert.False(fresh.CanLaunch);
    }

    [AvaloniaFact]
    public void Footer_LaunchFailure_ShowsAnErrorCard_AndAllowsLaunchingAgain()
    {
        // Deleting the executable makes the launch fail; an error card follows, and CanLaunch is
        // true again afterwards.
        File.Delete(Path.Combine(AddGameFolder(), "Soulstorm.exe"));
        var tasks = Get<ProgressTasksComponentViewModel>();
        // Cards left by earlier tests are cleared so that only this launch's cards are found.
        tasks.InfoTasks.Clear();
        Footer.LaunchSoulstorm().GetAwaiter().GetResult();

        Assert.Contains(tasks.InfoTasks, t => t.Title.Key == "Error.LaunchFailed");
        Assert.True(Footer.CanLaunch);
    }
}
