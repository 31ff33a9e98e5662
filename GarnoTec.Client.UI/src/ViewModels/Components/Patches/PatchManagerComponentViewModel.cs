/*
 * Builds one list item per game patch, checks each patch against the current game directory and
 * shows a single message naming the patches that failed. The constructor wraps the four injected
 * patches and subscribes to page changes, while path changes are subscribed only on first load.
 * The first load, a page change and a path change each run the same verification. A cancellation
 * token, reset on each run, lets a run stop early without showing its message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.ViewModels.Items;
using GarnoTec.Client.UI.ViewModels.Pages;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Patches;
using GarnoTec.ClientCore.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace GarnoTec.Client.UI.ViewModels.Components.Patches;

public partial class PatchManagerComponentViewModel : PageComponentViewModelBase<PatchesPageViewModel>
{
    private readonly IUserCommunicationService _userCommunicationService;
    private readonly LocaleManager _localeManager;
    /// <summary>
    /// Supplies the token for each verification run, so a run can see when it has been cancelled
    /// and stop early.
    /// </summary>
    private readonly CancellationTokenManager _pageChangedTokenManager = new();

    [ObservableProperty] private PatchItemViewModel[] _patches;
    /// <summary>
    /// Taken from the options once at construction, and only ever set to true later, once a run
    /// finds a directory.
    /// </summary>
    [ObservableProperty] private bool _currentDirIsNotNull = Options.CurrentDir is not null;

    public PatchManagerComponentViewModel(
        IUserCommunicationService userCommunicationService,
        ProgressTasksComponentViewModel progressTasksComponentViewModel,
        LocaleManager localeManager,
        PatchUnlockRaces patchUnlockRaces,
        PatchRuFont patchRuFont,
        PatchCamera patchCamera,
        PatchRemoveWeather patchRemoveWeather)
    {
        _userCommunicationService = userCommunicationService;
        _localeManager = localeManager;
        PatchBase[] patches = new PatchBase[]
        {
            patchUnlockRaces,
            patchRuFont,
            patchCamera,
            patchRemoveWeather
        };
        // Items are created in the array order above, which is also the order patches are verified
        // and named in the message.
        Patches = patches.Select(patch => new PatchItemViewModel(patch, progressTasksComponentViewModel, _localeManager))
                .ToArray();
        WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
    }

    protected override void OnFirstLoad()
    {
        // Path changes are subscribed here rather than in the constructor, so they only lead to
        // verification after the first load.
        WeakReferenceMessenger.Default.Register<PathChangedMessage>(this);
        VerifyPatches();
    }

    protected override void OnPageChanged()
    {
        VerifyPatches();
    }

    protected override void OnPathChanged()
    {
        VerifyPatches();
    }

    /// <summary>
    /// Returns without doing anything while no game directory is set. Each patch is awaited in
    /// turn, so the patches are checked one after another.
    /// </summary>
    private async void VerifyPatches()
    {
        if (Options.CurrentDir is null)
        {
            return;
        }
        CurrentDirIsNotNull = true;
        // Every run takes a fresh token; a run whose token is cancelled stops before its next
        // patch.
        CancellationToken token = _pageChangedTokenManager.Reset();
        List<string> nonVerifiedPatchNames = new List<string>();

        foreach (var patch in Patches)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (!await patch.TryVerify())
            {
                nonVerifiedPatchNames.Add(patch.Name.Value);
            }
        }

        // A run that was cancelled after its last patch also shows nothing, even if some patches
        // failed.
        if (nonVerifiedPatchNames.Count == 0 || token.IsCancellationRequested)
        {
            return;
        }

        StringBuilder stringBuilder = new StringBuilder();
        // With one failure "A" the message is text + "A"; with "A" and "B" it is text + "\n* A\n*
        // B", so several names form a bulleted list.
        if (nonVerifiedPatchNames.Count > 1)
        {
            stringBuilder.Append("\n* ");
        }
        stringBuilder.AppendJoin("\n* ", nonVerifiedPatchNames);

        string title = _localeManager.GetResourceString("Error.PatchVerifyTitle");
        string text = _localeManager.GetResourceString("Error.PatchVerifyText");
        await _userCommunicationService.ShowText(text + stringBuilder, title);
    }
}
