/*
 * Wraps each available patch in an item view model and verifies them all when the component first
 * loads, when the page changes and when the path changes. A check runs only once
 * Options.CurrentDir is set. It verifies the patches one by one in their given order and collects
 * the names of those that fail. One dialog then lists every failed name, unless nothing failed or
 * the pass was cancelled. Page-changed messages are registered at construction, and path-changed
 * messages only on first load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Pages.Patches.PatchItem;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Patches;
using GarnoTec.ClientCore.Util;

namespace GarnoTec.Client.UI.Views.Pages.Patches.Components;

public partial class PatchManagerComponentViewModel : PageComponentViewModelBase<PatchesPageViewModel>
{
    [ObservableProperty]
    private PatchItemViewModel[] _patches;
    /// <summary>
    /// Taken from Options.CurrentDir at construction; this class only ever sets it to true
    /// afterwards, never back to false.
    /// </summary>
    [ObservableProperty]
    private bool _currentDirIsNotNull = Options.CurrentDir != null;

    private readonly IUserCommunicationService _userCommunicationService;
    private readonly LocaleManager _localeManager;

    private readonly CancellationTokenManager _pageChangedTokenManager = new();

    public PatchManagerComponentViewModel(IUserCommunicationService userCommunicationService,
                                          ProgressTasksComponentViewModel progressTasksComponentViewModel,
                                          LocaleManager localeManager,
                                          IEnumerable<PatchBase> patches)
    {
        _userCommunicationService = userCommunicationService;
        _localeManager = localeManager;
        // Patches keeps the order of the injected sequence, which is also the order of
        // verification and of names in the error dialog.
        Patches = patches.Select(patch=> new PatchItemViewModel(patch, progressTasksComponentViewModel, localeManager)).ToArray();

        // Path-changed registration is held back until OnFirstLoad, so before that only page
        // changes are subscribed here.
        WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
    }

    protected override void OnFirstLoad()
    {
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
    /// Callers do not await this; each pass checks its token between patches and again before
    /// reporting, so a cancelled pass ends without a dialog.
    /// </summary>
    private async void VerifyPatches()
    {
        // Without a current directory nothing is verified, and CurrentDirIsNotNull keeps its
        // current value.
        if (Options.CurrentDir == null)
        {
            return;
        }
        CurrentDirIsNotNull = true;

        CancellationToken cancellationToken = _pageChangedTokenManager.Reset();
        List<string> nonVerifiedPatchNames = new();
        foreach (var patch in Patches)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            if (!await patch.TryVerify())
            {
                nonVerifiedPatchNames.Add(patch.Name.Value);
            }
        }
        // Checked again after the loop so that a pass cancelled during its last verification still
        // shows no dialog.
        if (nonVerifiedPatchNames.Count == 0 || cancellationToken.IsCancellationRequested)
        {
            return;
        }

        System.Text.StringBuilder nonVerifiedPatchNamesString = new();
        // One failure puts the name straight after the error text; for names A and B the text gets
        // a newline, "* A", a newline, "* B".
        if (nonVerifiedPatchNames.Count > 1)
        {
            nonVerifiedPatchNamesString.Append("\n* ");
        }
        nonVerifiedPatchNamesString.AppendJoin("\n* ", nonVerifiedPatchNames);


        await _userCommunicationService.ShowText(_localeManager.GetResourceString("Error.PatchVerifyTitle"), _localeManager.GetResourceString("Error.PatchVerifyText") + nonVerifiedPatchNamesString);
    }
}
