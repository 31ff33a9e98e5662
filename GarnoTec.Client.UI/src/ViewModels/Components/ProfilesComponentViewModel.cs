/*
 * Shows the game profiles found for the current game directory and passes the chosen profile back
 * to the profile manager. The list and selection are refreshed from the manager on first load, on
 * a page change and on a path change. Nothing is loaded while no directory is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.ViewModels.Pages;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using System.Collections.Generic;

namespace GarnoTec.Client.UI.ViewModels.Components;

public sealed partial class ProfilesComponentViewModel : PageComponentViewModelBase<MainPageViewModel>
{
    [ObservableProperty] private List<SoulstormProfileModel> _profiles;
    [ObservableProperty] private SoulstormProfileModel _currentProfile;
    /// <summary>
    /// Starts from whether a directory exists at construction and only becomes true later, once
    /// profiles are loaded.
    /// </summary>
    [ObservableProperty] private bool _areProfilesVisible = Options.CurrentDir is not null;
    private readonly SoulstormProfileManager _profileManager;

    public ProfilesComponentViewModel(SoulstormProfileManager profileManager)
    {
        _profileManager = profileManager;
        WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
        WeakReferenceMessenger.Default.Register<PathChangedMessage>(this);
    }

    protected override void OnFirstLoad()
    {
        SearchProfiles();
    }

    protected override void OnPageChanged()
    {
        SearchProfiles();
    }

    protected override void OnPathChanged()
    {
        SearchProfiles();
    }

    private void SearchProfiles()
    {
        if (Options.CurrentDir is null)
        {
            return;
        }

        AreProfilesVisible = true;
        // Assigning CurrentProfile here runs OnCurrentProfileChanged whenever the value differs,
        // which writes the same profile back to the manager.
        Profiles = _profileManager.Profiles;
        CurrentProfile = _profileManager.CurrentProfile;
    }

    /// <summary>
    /// The generated setter calls this only when the value actually changes. It relies on a
    /// directory being set, which holds whenever profiles have been loaded.
    /// </summary>
    partial void OnCurrentProfileChanged(SoulstormProfileModel value)
    {
        SoulstormProfileManager.SetCurrentProfile(Options.CurrentDir!, value);
    }
}
