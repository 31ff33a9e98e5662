/*
 * Keeps the maps page's list of maps, tracks each map's install state, and installs or removes the
 * maps currently shown. On first load it fetches the map descriptions into BaseMaps and shows that
 * list. It then verifies every map against the current game folder while loading images, and only
 * afterwards subscribes to path and map messages. Map messages filter and sort the shown list, or
 * start an install or removal, and each of those ends by clearing ActionInProgress and verifying
 * again. Two token managers keep verify runs apart from actions, and the flags FirstVerified,
 * FirstVerifyInProgress and ActionInProgress decide which of them may start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarnoTec.Client.UI.Models.Enums;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Services;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Utils;
using GarnoTec.Client.UI.Views.Pages.Maps.MapItem;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Mods;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Repositories;
using GarnoTec.ClientCore.Util;
using GarnoTec.ClientCore.Util.Searcher;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Serilog;

namespace GarnoTec.Client.UI.Views.Pages.Maps.Components;

public sealed partial class MapViewComponentViewModel : PageComponentViewModelBase<MapsPageViewModel>, IRecipient<IMapMessage>
{
    private readonly ModContentProvider _modProvider;
    private readonly LocaleManager _localeManager;
    private readonly IMapsRepository _mapsRepository;
    private readonly MapManagerService _mapManagerService;
    private readonly ProgressTasksComponentViewModel _progressTasksViewModel;

    /// <summary>
    /// Set only after a first verify finishes uncancelled; installs and removals require it, so
    /// they act only on known states.
    /// </summary>
    public bool FirstVerified { get; private set; }
    public bool FirstVerifyInProgress { get; private set; }
    public bool ActionInProgress { get; private set; }

    /// <summary>
    /// Full list from the repository; it stays null until the first load sets it, and CanFunction
    /// and Receive treat null as not ready.
    /// </summary>
    public List<MapItemViewModel>? BaseMaps { get; private set; }
    /// <summary>
    /// Runs delayed searches over BaseMaps; a Reset message cancels one still pending.
    /// </summary>
    private readonly CancellableItemSearcher<MapItemViewModel, IMapMessage.SearchQuery> _mapsSearcher = new();
    /// <summary>
    /// Bound list: either BaseMaps itself or a sorted search result.
    /// </summary>
    [ObservableProperty] private List<MapItemViewModel> _maps = new();

    /// <summary>
    /// Each verify run takes a fresh token from here; path changes and actions cancel it.
    /// </summary>
    private readonly CancellationTokenManager _mapsVerifyTokenManager = new();
    /// <summary>
    /// Token of the running install or removal, reset at its start and cancelled by
    /// CancelMapsAction.
    /// </summary>
    private readonly CancellationTokenManager _mapsActionTokenManager = new();
    // A running install or removal verifies when it ends; a verify meanwhile would overwrite its states.
    private bool CanVerifyMaps => CanFunction && !FirstVerifyInProgress && !ActionInProgress;
    private bool CanMakeAction => CanFunction && FirstVerified && !FirstVerifyInProgress && !ActionInProgress;
    private bool CanFunction => Options.CurrentDir != null && BaseMaps != null;

    public MapViewComponentViewModel(ModContentProvider modProvider, IMapsRepository mapsRepository,
        MapManagerService mapManagerService, ProgressTasksComponentViewModel progressTasksViewModel,
        LocaleManager localeManager)
    {
        _modProvider = modProvider;
        _localeManager = localeManager;
        _mapsRepository = mapsRepository;
        _progressTasksViewModel = progressTasksViewModel;
        _mapManagerService = mapManagerService;

        // Page changes are handled from construction, while path and map messages are registered
        // only after the first load.
        WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
    }

    protected override void OnFirstLoad()
    {
        Task.Run(async () =>
        {
            try
            {
                var maps = await _mapsRepository.GetMaps(Array.Empty<string>());
                BaseMaps = maps.Select(mapDesc => new MapItemViewModel(mapDesc)).ToList();

                // Maps is bound, so it is set on the UI thread.
                await Dispatcher.UIThread.InvokeAsync(ResetMaps);

                // Verification and image loading run side by side; map and path messages are
                // received only after both end.
                await Task.WhenAll(FirstVerifyMaps(), LoadMapImages());
                WeakReferenceMessenger.Default.Register<PathChangedMessage>(this);
                WeakReferenceMessenger.Default.Register<IMapMessage>(this);
            }
            catch (Exception ex)
            {
                // A failure before the registrations leaves map and path messages unregistered.
                Log.Error(ex, "Maps failed to load");
            }
        });
    }

    private async Task LoadMapImages()
    {
        // Images load one at a time, and a failing map is logged while the rest still load.
        foreach (var map in BaseMaps)
        {
            try
            {
                await map.LoadImage();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load image for map {MapId}", map.Id);
            }
        }
    }

    protected override void OnPathChanged()
    {
        // Both running tasks worked on the old folder, so both are cancelled before a first verify
        // of the new one.
        _mapsVerifyTokenManager.CancelAndDispose();
        _mapsActionTokenManager.CancelAndDispose();

        Dispatcher.UIThread.InvokeAsync(FirstVerifyMaps);
    }

    protected override void OnPageChanged()
    {
        Dispatcher.UIThread.InvokeAsync(() => VerifyMaps());
    }

    private async Task FirstVerifyMaps()
    {
        await VerifyMaps(true);
    }

    private async Task VerifyMaps(bool isFirstVerify = false)
    {
        // A first verify skips this gate and runs even during an action; other verifies return
        // while an action or first verify runs, or before the component can work.
        if (!isFirstVerify && !CanVerifyMaps) return;

        if (isFirstVerify)
        {
            FirstVerified = false;
            FirstVerifyInProgress = true;
        }

        // This run's token; a later CancelAndDispose on the manager cancels it.
        var mapsVerifyToken = _mapsVerifyTokenManager.Reset();
        await ProgressTask.Run(VerifyMapsProgressTask, mapsVerifyToken)
            .AttachToProgressViewModel(_progressTasksViewModel)
            .TryAwait();

        // A cancelled first verify leaves FirstVerifyInProgress set and FirstVerified false, so
        // actions stay blocked until a later first verify completes.
        if (isFirstVerify && !mapsVerifyToken.IsCancellationRequested)
        {
            FirstVerified = true;
            FirstVerifyInProgress = false;
        }
    }

    private async Task VerifyMapsProgressTask(ProgressListenerModel progressListener,
        CancellationToken token)
    {
        // Nothing to check without a game folder (choosing one verifies again).
        if (Options.CurrentDir == null) return;
        var installDir = Options.CurrentDir.MapsDir;
        var mapVerifier = Di.Get<ModificationVerifier>();

        var verifyOperationName = _localeManager["PTask.VerifyingMaps"];
        var verifyingMapTemplate = _localeManager["PTask.VerifyingTemplate"];

        // Progress total is the map count, one step per verified map.
        progressListener.Setup(verifyOperationName.Value, BaseMaps!.Count);

        for (int i = 0; i < BaseMaps!.Count; i++)
        {
            // Checked before each map: maps already done keep their new state, and the rest keep
            // their old one.
            if (token.IsCancellationRequested) return;

            var map = BaseMaps[i];
            var lastState = map.State;
            // InProcess is shown while this map is checked, and lastState restores the previous
            // state if checking throws.
            map.SetState(MapState.InProcess);
            progressListener.Report(extraInfo: string.Format(verifyingMapTemplate.Value, map.Name));
            try
            {
                var modInfo = await mapVerifier.Verify(installDir, await _modProvider.GetByIdAsync(map.Id), true);
                // Invalid files outrank missing ones, and a null result counts as installed; e.g.
                // a map with both invalid and missing files becomes NotUpdated, while one with
                // only missing files becomes NotInstalled.
                map.SetState(modInfo != null
                    ? modInfo.HasInvalidFiles
                        ? MapState.NotUpdated
                        : modInfo.HasMissingFiles
                            ? MapState.NotInstalled
                            : MapState.Installed
                    : MapState.Installed);

                // Reported only on success, so a failed map adds no progress step.
                progressListener.Report($"{i + 1}/{BaseMaps.Count} {verifyOperationName.Value}", progressIncrease: 1);
            }
            catch (Exception ex)
            {
                map.SetState(lastState);
                Log.Error(ex, map.Name + " failed to verify");
            }
        }
    }


    public void Receive(IMapMessage msg)
    {
        // Messages that arrive before BaseMaps exists are dropped.
        if (BaseMaps == null) return;
        switch (msg)
        {
            case IMapMessage.SearchQuery query:
                SearchMaps(query);
                break;
            case IMapMessage.Reset reset:
                // A search still waiting for its delay would replace the reset list afterwards.
                _mapsSearcher.Cancel();
                ResetMaps();
                break;
            case IMapMessage.InstallAllMaps installAllMaps:
                // Install and removal act on Maps, the filtered and sorted list in view, not on
                // BaseMaps.
                InstallCurrentMaps();
                break;
            case IMapMessage.UninstallAllMaps uninstallAllMaps:
                UninstallCurrentMaps();
                break;
        }
    }

    private async void SearchMaps(IMapMessage.SearchQuery query)
    {
        if (BaseMaps == null) return;
        var searchResult = await _mapsSearcher.SearchDelayed(BaseMaps, query, TimeSpan.FromMilliseconds(150));
        // A null result leaves Maps as it is.
        if (searchResult == null) return;

        // The query's order; its keys (players, size) are numbers in text, so "1024" goes after "128".
        var key = query.SortBy.Compile();
        // Keys that don't parse count as 0, and ThenBy on the raw key orders those among
        // themselves; e.g. ascending "128", "1024", "x" gives "x" (0), "128", "1024".
        Func<MapItemViewModel, long> number = m => long.TryParse(key(m)?.ToString(), out var n) ? n : 0;
        Maps = (query.IsDesc ? searchResult.OrderByDescending(number).ThenByDescending(key) : searchResult.OrderBy(number).ThenBy(key)).ToList();
    }

    private void ResetMaps()
    {
        // Maps becomes the same list instance as BaseMaps.
        Maps = BaseMaps!;
    }

    private async void InstallCurrentMaps()
    {
        if (!CanMakeAction) return;
        // Set at once, so a second install or removal message finds CanMakeAction false.
        ActionInProgress = true;

        _mapsActionTokenManager.Reset();
        // Stops any running verify; a verify follows when the action ends.
        _mapsVerifyTokenManager.CancelAndDispose();

        // Sums cover only the maps in view; e.g. two maps of 100 and 50 packed bytes need 150
        // bytes free on C.
        long packedMapsSize = 0;
        long unpackedMapsSize = 0;
        foreach (var map in Maps)
        {
            packedMapsSize += map.PackedSize;
            unpackedMapsSize += map.UnpackedSize;
        }

        // Packed size is checked against drive C, and unpacked size against the drive letter that
        // starts the game folder's path.
        if (!DriveInfoHelper.RequireFreeSpace(
                ('C', packedMapsSize),
                (Options.CurrentDir!.Location[0], unpackedMapsSize)
            ))
        {
            var mapsSize = CoreExtensions.BytesLengthToString(packedMapsSize);
            Log.Warning("C drive must have at least {FormattedSize} of free space", mapsSize);
            // Clears ActionInProgress without a verify, since no map was touched.
            CancelMapsAction();
            return;
        }

        var mapIds = Maps.Select(m => m.Id).ToArray();
        try
        {
            // CancelMapsAction is handed to the task as its cancellation action, so cancelling it
            // also clears the flag.
            await _mapManagerService.InstallMapsAsync(Config.CacheFolder,
                    Options.CurrentDir!.MapsDir, _mapsActionTokenManager.Token, mapIds)
                .SetCancellationAction(CancelMapsAction)
                .AttachToProgressViewModel(_progressTasksViewModel)
                .InternalTask;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Current maps installation failed");
            var message = Di.Get<IResourceService>().GetString("Error.CantDownloadMaps");
            await Di.Get<IUserCommunicationService>().ShowText("", message);
        }
        finally
        {
            // The flag is cleared before VerifyMaps because CanVerifyMaps is false while
            // ActionInProgress is set.
            CancelMapsAction();
            await VerifyMaps();
        }
    }

    private async void UninstallCurrentMaps()
    {
        // Same gating and token order as the install, but without a free-space check.
        if (!CanMakeAction) return;
        ActionInProgress = true;

        _mapsActionTokenManager.Reset();
        _mapsVerifyTokenManager.CancelAndDispose();

        var mapIds = Maps.Select(m => m.Id).ToArray();
        try
        {
            await _mapManagerService.UninstallMapsAsync(Options.CurrentDir!.MapsDir,
                    _mapsActionTokenManager.Token, mapIds)
                .SetCancellationAction(CancelMapsAction)
                .AttachToProgressViewModel(_progressTasksViewModel)
                .InternalTask;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Current maps uninstallation failed");
            var message = Di.Get<IResourceService>().GetString("Error.CantRemoveMaps");
            await Di.Get<IUserCommunicationService>().ShowText("", message);
        }
        finally
        {
            CancelMapsAction();
            await VerifyMaps();
        }
    }

    private void CancelMapsAction()
    {
        // Called at the end of each action and as its cancellation action; cancelling the token
        // also stops an action still running.
        _mapsActionTokenManager.CancelAndDispose();
        ActionInProgress = false;
    }
}
