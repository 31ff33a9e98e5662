/*
 * Holds the full list of map items and the list currently shown, and keeps each map's install
 * state in step with the current game directory. On first load it reads maps from the repository,
 * shows them, then verifies all of them and loads their images in parallel. Only after that does
 * it subscribe to path changes and map messages, so earlier searches and actions are not received.
 * Verification runs as a progress task under its own cancellation token, and a path change cancels
 * both tokens and restarts a first verification. Install and uninstall act on the currently shown
 * maps, cancel any running verification, and verify again when they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.Models.Enums;
using GarnoTec.Client.UI.Services;
using GarnoTec.Client.UI.ViewModels.Items;
using GarnoTec.Client.UI.ViewModels.Pages;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Mods;
using GarnoTec.ClientCore.Repositories;
using GarnoTec.ClientCore.Util;
using Serilog;

namespace GarnoTec.Client.UI.ViewModels.Components.Maps;

public sealed partial class MapViewComponentViewModel : PageComponentViewModelBase<MapsPageViewModel>, IRecipient<IMapMessage>
{
    private readonly ModContentProvider _modProvider;
    private readonly LocaleManager _localeManager;
    private readonly IMapsRepository _mapsRepository;
    private readonly MapManagerService _mapManagerService;

    private readonly ProgressTasksComponentViewModel _progressTasksViewModel;
    public bool FirstVerified { get; private set; }
    public bool FirstVerifyInProgress { get; private set; }
    public bool ActionInProgress { get; private set; }
    /// <summary>
    /// Stays null until the repository load finishes, and CanFunction is false until then.
    /// </summary>
    public List<MapItemViewModel>? BaseMaps { get; private set; }

    /// <summary>
    /// Maps is the filtered view. ResetMaps sets it to the BaseMaps list itself, and searches
    /// replace it with a result list.
    /// </summary>
    [ObservableProperty] private List<MapItemViewModel> _maps = new();

    /// <summary>
    /// Verification and actions use separate token managers, so an action can cancel verification
    /// and a path change can cancel both.
    /// </summary>
    private readonly CancellationTokenManager _mapsVerifyTokenManager = new();
    private readonly CancellationTokenManager _mapsActionTokenManager = new();

    public MapViewComponentViewModel(
        ModContentProvider modProvider,
        IMapsRepository mapsRepository,
        MapManagerService mapManagerService,
        ProgressTasksComponentViewModel progressTasksViewModel,
        LocaleManager localeManager)
    {
        _modProvider = modProvider;
        _localeManager = localeManager;
        _mapsRepository = mapsRepository;
        _progressTasksViewModel = progressTasksViewModel;
        _mapManagerService = mapManagerService;
        IMessengerExtensions.Register<PageChangedMessage>(WeakReferenceMessenger.Default, this);
    }

    /// <summary>
    /// A first verification or a running action blocks later ones (the action verifies when it
    /// ends). Actions also need a finished first verification and no running action.
    /// </summary>
    private bool CanVerifyMaps => CanFunction && FirstVerifyInProgress == false && !ActionInProgress;
    private bool CanMakeAction => CanFunction && FirstVerified && !FirstVerifyInProgress && !ActionInProgress;
    private bool CanFunction => Options.CurrentDir is not null && BaseMaps is not null;

    protected override void OnFirstLoad()
    {
        Task.Run(async () =>
        {
            try
            {
                var allMaps = await _mapsRepository.GetMaps();
                BaseMaps = allMaps.Select(mapDesc => new MapItemViewModel(mapDesc)).ToList();

                // The full list is shown before verification, so maps appear while their states
                // are still being checked. Maps is bound, so it is set on the UI thread.
                await Dispatcher.UIThread.InvokeAsync(ResetMaps);

                // Both work on the same BaseMaps items. Images load one at a time, and a failed
                // image is logged without stopping the rest.
                await Task.WhenAll(FirstVerifyMaps(), LoadMapImages());

                // The messages are registered only after the first verification and images finish,
                // so searches or actions sent earlier are dropped.
                IMessengerExtensions.Register<PathChangedMessage>(WeakReferenceMessenger.Default, this);
                IMessengerExtensions.Register<IMapMessage>(WeakReferenceMessenger.Default, this);
            }
            catch (Exception exc)
            {
                // If any step above throws, the registrations are skipped, and the component does
                // not receive PathChangedMessage or IMapMessage through this path.
                Log.Error(exc, "Maps failed to load");
            }
        });
    }

    private async Task LoadMapImages()
    {
        foreach (var map in BaseMaps!)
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
        // Clears FirstVerified through FirstVerifyMaps, which blocks install and uninstall until
        // the new directory is checked.
        _mapsVerifyTokenManager.CancelAndDispose();
        _mapsActionTokenManager.CancelAndDispose();
        Dispatcher.UIThread.InvokeAsync(FirstVerifyMaps);
    }

    protected override void OnPageChanged()
    {
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // A non-first VerifyMaps returns at once while a first verification or an action is
            // running.
            await VerifyMaps();
        });
    }

    private async Task FirstVerifyMaps() => await VerifyMaps(true);

    private async Task VerifyMaps(bool isFirstVerify = false)
    {
        // A first verification skips the gate, so a path change can restart one while another is
        // still in progress.
        if (!isFirstVerify && !CanVerifyMaps) return;

        if (isFirstVerify)
        {
            FirstVerified = false;
            FirstVerifyInProgress = true;
        }

        // The token from Reset is the one checked below to decide whether this run completed.
        var mapsVerifyToken = _mapsVerifyTokenManager.Reset();

        await ProgressTask.Run(VerifyMapsProgressTask, mapsVerifyToken)
            .AttachToProgressViewModel(_progressTasksViewModel)
            .TryAwait();

        // If the run was cancelled, the flags stay at "in progress". The newer first verification
        // that caused the cancel will set them when it ends.
        if (isFirstVerify == true && mapsVerifyToken.IsCancellationRequested == false)
        {
            FirstVerified = true;
            FirstVerifyInProgress = false;
        }
    }

    private async Task VerifyMapsProgressTask(ProgressListenerModel progressListener, CancellationToken token)
    {
        var installDir = Options.CurrentDir!.MapsDir;
        var mapVerifier = Di.Get<ModificationVerifier>();

        var verifyOperationName = _localeManager.GetLocalizedText("PTask.VerifyingMaps");
        var verifyingMapTemplate = _localeManager.GetLocalizedText("PTask.VerifyingTemplate");
        // The total is one step per map, and each successful map adds 1 below.
        progressListener.Setup(verifyOperationName.Value, BaseMaps!.Count);

        for (int i = 0; i < BaseMaps.Count; i++)
        {
            // Cancellation is checked between maps only, so a map already being verified finishes
            // first.
            if (token.IsCancellationRequested) return;

            var map = BaseMaps[i];
            var lastState = map.State;
            // InProcess marks the map while it is checked. The catch below puts back the earlier
            // state if verification throws.
            map.SetState(MapState.InProcess);

            progressListener.Report(task: string.Format(verifyingMapTemplate.Value, map.Name));

            try
            {
                var verificationInfo = await mapVerifier.Verify(
                    installDir, await _modProvider.GetByIdAsync(map.Id), true);

                // null or no problems gives Installed. Missing files alone give NotInstalled. Any
                // invalid files, with or without missing ones, give NotUpdated.
                map.SetState(verificationInfo is null ? MapState.Installed :
                    verificationInfo.HasMissingFiles && !verificationInfo.HasInvalidFiles ? MapState.NotInstalled :
                    !verificationInfo.HasMissingFiles && verificationInfo.HasInvalidFiles || verificationInfo.HasMissingFiles && verificationInfo.HasInvalidFiles ? MapState.NotUpdated :
                    MapState.Installed);

                // For example, the third of ten maps reports "3/10" followed by the operation
                // name. A map that throws adds no progress.
                progressListener.Report(overall: $"{i + 1}/{BaseMaps.Count} {verifyOperationName.Value}", overallVal: 1);
            }
            catch (Exception exc)
            {
                map.SetState(lastState);
                Log.Error(exc, map.Name + " failed to verify");
            }
        }
    }

    public void Receive(IMapMessage msg)
    {
        // Guards against messages arriving before the repository list is built.
        if (BaseMaps is null) return;

        switch (msg)
        {
            case IMapMessage.SearchQuery queryMsg:
                SearchMaps(queryMsg);
                break;

            case IMapMessage.Reset:
                ResetMaps();
                break;

            case IMapMessage.InstallAllMaps:
                InstallCurrentMaps();
                break;

            case IMapMessage.UninstallAllMaps:
                UninstallCurrentMaps();
                break;
        }
    }

    private async void SearchMaps(IMapMessage.SearchQuery query)
    {
        if (BaseMaps is null) return;

        var comparer = new ItemSearcher<MapItemViewModel>();
        var searchResult = await comparer.Search(BaseMaps, query);

        // A null result leaves the current list on screen.
        if (searchResult is not null)
            Maps = searchResult;
    }

    private void ResetMaps()
    {
        Maps = BaseMaps!;
    }

    private async void InstallCurrentMaps()
    {
        if (!CanMakeAction) return;

        ActionInProgress = true;

        // A fresh action token is created before verification is cancelled, so the install runs
        // under a live token.
        _mapsActionTokenManager.Reset();
        _mapsVerifyTokenManager.CancelAndDispose();

        // Takes the shown list once, so a search during the install does not change which maps are
        // sized and installed.
        var maps = Maps;
        long packedSize = 0, unpackedSize = 0;
        foreach (var map in maps)
        {
            packedSize += map.PackedSize;
            unpackedSize += map.UnpackedSize;
        }

        // Each pair is a drive letter and the bytes it needs. Packed (download) size is checked on
        // C, and unpacked size on the drive named by the first character of the current
        // directory's location.
        if (!DriveInfoHelper.RequireFreeSpace(('C', packedSize), (Options.CurrentDir!.Location[0], unpackedSize)))
        {
            var formatted = BytesFormatter.Format(packedSize);
            Log.Warning("C drive must have at least {FormattedSize} of free space", formatted);
            // Clears ActionInProgress, otherwise every later action and verification would stay
            // blocked.
            CancelMapsAction();
            return;
        }

        var ids = maps.Select(m => m.Id).ToArray();

        try
        {
            await _mapManagerService.InstallMapsAsync(Config.CacheFolder, Options.CurrentDir!.MapsDir, _mapsActionTokenManager.Token, ids)
                .SetCancellationAction(CancelMapsAction)
                .AttachToProgressViewModel(_progressTasksViewModel)
                .InternalTask;
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Current maps installation failed");
            var text = Di.Get<IResourceService>().GetString("Error.CantDownloadMaps");
            await Di.Get<IUserCommunicationService>().ShowText("", text);
        }
        finally
        {
            // The action flag is cleared before verifying, because VerifyMaps returns early while
            // ActionInProgress is true. The verification then refreshes every map's state after
            // success or failure.
            CancelMapsAction();
            await VerifyMaps();
        }
    }

    private async void UninstallCurrentMaps()
    {
        if (!CanMakeAction) return;

        ActionInProgress = true;

        _mapsActionTokenManager.Reset();
        _mapsVerifyTokenManager.CancelAndDispose();

        Log.Information("Uninstalling current maps:");

        // Uninstall reads Maps at this moment, so it acts on whatever the last search or reset
        // left on screen.
        var ids = Maps.Select(m => m.Id).ToArray();

        try
        {
            await _mapManagerService.UninstallMapsAsync(Options.CurrentDir!.MapsDir, _mapsActionTokenManager.Token, ids)
                .SetCancellationAction(CancelMapsAction)
                .AttachToProgressViewModel(_progressTasksViewModel)
                .InternalTask;
        }
        catch (Exception exc)
        {
            Log.Error(exc, "Current maps uninstallation failed");
            var text = Di.Get<IResourceService>().GetString("Error.CantRemoveMaps");
            await Di.Get<IUserCommunicationService>().ShowText("", text);
        }
        finally
        {
            CancelMapsAction();
            await VerifyMaps();
        }
    }

    /// <summary>
    /// Also passed as the task's cancellation action, so cancelling from the progress view frees
    /// the action flag.
    /// </summary>
    private void CancelMapsAction()
    {
        _mapsActionTokenManager.CancelAndDispose();
        ActionInProgress = false;
    }
}
