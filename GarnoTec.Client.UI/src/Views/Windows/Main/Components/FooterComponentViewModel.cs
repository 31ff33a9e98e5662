/*
 * Feeds the footer from three sources: messenger messages for server and player state, Options for
 * the known game folders and their mods, and the launcher service for Play. Message handlers may
 * run off the UI thread, so they post their updates to the UI dispatcher. Choosing a folder makes
 * it Options' current folder, rescans its mods, reselects a mod and broadcasts PathChangedMessage
 * so the run-options flyout rereads. The constructor also starts the online-state runner and
 * listens for folders found by the lobby updater.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Models.Messages.ServerStateMessages;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.Client.UI.Views.Flyouts;
using GarnoTec.Client.UI.Views.Pages;
using GarnoTec.Client.UI.Views.Pages.Main;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Mods;
using GarnoTec.ClientCore.Util;
using Serilog;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

/// <summary>
/// The bottom bar: server state, players count, game folder, mod, game version and the Play button.
/// </summary>
public sealed partial class FooterComponentViewModel : ComponentViewModelBase
{
    private readonly SoulstormLauncherService _launcherService;
    private readonly IUserCommunicationService _userCommunicationService;
    private readonly ProgressTasksComponentViewModel _progressTasks;
    private readonly LocaleManager _localeManager;

    [ObservableProperty] private bool _isServerAlive;
    [ObservableProperty] private int _playersCount;
    /// <summary>
    /// Starts from the saved UI state. The field initializer does not call
    /// OnIsPlayersListOpenChanged, so construction writes nothing back.
    /// </summary>
    [ObservableProperty] private bool _isPlayersListOpen = UiState.Instance.PlayersOpened;

    [ObservableProperty] private List<string> _locations;
    [ObservableProperty] private string _selectedLocation;
    [ObservableProperty] private List<ModFileModel> _mods;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanLaunch))] private ModFileModel _selectedMod;

    [ObservableProperty] private bool _hasAlternativeVersion;
    [ObservableProperty] private bool _isAlternativeVersionSelected;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanLaunch))] private bool _isLaunching;

    /// <summary>
    /// A Steam (1.3) install is started as the patched 1.2 unless its own version is chosen.
    /// </summary>
    public string AlternativeVersionName => "Steam 1.3";

    public bool CanLaunch => Options.CurrentDir is not null && SelectedMod is not null && !IsLaunching;

    public RunOptionsFlyoutViewModel LaunchOptions { get; }

    public FooterComponentViewModel(RunOptionsFlyoutViewModel launchOptions, SoulstormLauncherService launcherService,
        IUserCommunicationService userCommunicationService, ProgressTasksComponentViewModel progressTasks,
        LocaleManager localeManager, SoulstormLobbyInfoUpdater lobbyInfoUpdater,
        BackgroundTaskRunner<CheckOnlineStateTask, PageChangedTaskCondition<MainPageViewModel>> onlineStateRunner)
    {
        LaunchOptions = launchOptions;
        _launcherService = launcherService;
        _userCommunicationService = userCommunicationService;
        _progressTasks = progressTasks;
        _localeManager = localeManager;

        WeakReferenceMessenger.Default.Register<ServerStateMessage>(this,
            (_, msg) => Dispatcher.UIThread.Post(() => IsServerAlive = msg.IsOnline));
        WeakReferenceMessenger.Default.Register<PlayersInfoMessage>(this,
            (_, msg) => Dispatcher.UIThread.Post(() => PlayersCount = msg.Players.Length));

        // Falls back to the first known folder, or to null when none is known. On null the change
        // hook returns early and Mods stays unset.
        ReloadLocations(Options.CurrentDir?.Location ?? Options.SoulstormLocations.Keys.FirstOrDefault());
        onlineStateRunner.RunForever(3000, 3000);

        // Folders the lobby updater finds from a running game join the list.
        Task.Run(async () =>
        {
            await foreach (var location in lobbyInfoUpdater.NewFoundSoulstormLocations)
                Dispatcher.UIThread.Post(() => ReloadLocations(SelectedLocation));
        });
    }

    private void ReloadLocations(string selected)
    {
        Locations = Options.SoulstormLocations.Keys.Order().ToList();
        // The generated setter calls OnSelectedLocationChanged only when the value differs from
        // the current one.
        SelectedLocation = selected;
    }

    partial void OnSelectedLocationChanged(string value)
    {
        if (value is null) return;
        if (Options.CurrentDir?.Location != value) Options.SetCurrentDir(value);

        var dir = Options.CurrentDir!;
        // Found mods add or overwrite entries by file name; entries for mods that are no longer on
        // disk stay in dir.Mods.
        foreach (var mod in new ModFinder().FindMods(dir.Location))
            dir.Mods[mod.FileName] = mod;
        // Captured before SelectedMod is reassigned so the fallback chain below can look for it.
        // With no playable mods the chain ends in null and CanLaunch becomes false.
        var lastMod = SelectedMod?.FileName;
        Mods = dir.Mods.Values.Where(m => m.Playable).OrderBy(m => m.UiName).ToList();
        // The mod chosen before stays chosen when this folder has it too; otherwise vanilla.
        SelectedMod = Mods.FirstOrDefault(m => m.FileName == lastMod)
                      ?? Mods.FirstOrDefault(m => m.IsVanilla) ?? Mods.FirstOrDefault();
        HasAlternativeVersion = dir.IsSteam;
        // Resets on every folder change, so a previous folder's Steam 1.3 choice never carries
        // over.
        IsAlternativeVersionSelected = false;
        // CanLaunch also depends on Options.CurrentDir, which raises no change notice, so the
        // change is announced here.
        OnPropertyChanged(nameof(CanLaunch));
        WeakReferenceMessenger.Default.Send(new PathChangedMessage());
    }

    partial void OnIsPlayersListOpenChanged(bool value)
    {
        UiState.Instance.PlayersOpened = value;
        // Saved at once so the open state survives a restart, then broadcast to listeners.
        UiState.Instance.Save();
        WeakReferenceMessenger.Default.Send(new PlayersOpenMessage(value));
    }

    public void OpenLocation()
    {
        Options.CurrentDir?.Location.OpenPath();
    }

    public async Task AddLocation()
    {
        var location = await _userCommunicationService.ShowSoulstormDirPicker(_localeManager["Footer.AddDowLocationTitle"].Value);
        if (string.IsNullOrEmpty(location)) return;

        // A folder that is already known makes TryAdd fail but is still selected; only a folder
        // that is neither added nor known shows the error.
        if (Options.TryAddSoulstormLocation(location) || Options.SoulstormLocations.ContainsKey(location))
            ReloadLocations(location);
        else
            _progressTasks.AttachInfoTask(InfoTask.Error(_localeManager["Error.NotDowLocation", location]));
    }

    public async Task LaunchSoulstorm()
    {
        // Guards against repeated clicks: while a launch is awaited, IsLaunching keeps CanLaunch
        // false.
        if (!CanLaunch) return;
        IsLaunching = true;
        try
        {
            await _launcherService.LaunchSoulstorm(SelectedMod.FileName, IsAlternativeVersionSelected, Options.CurrentDir!);
        }
        catch (Exception e)
        {
            Log.Error(e, "Soulstorm launch failed");
            // Failures are logged and shown as an info task rather than rethrown, and finally
            // re-enables Play in either case.
            _progressTasks.AttachInfoTask(InfoTask.Error(_localeManager["Error.LaunchFailed"]));
        }
        finally
        {
            IsLaunching = false;
        }
    }
}
