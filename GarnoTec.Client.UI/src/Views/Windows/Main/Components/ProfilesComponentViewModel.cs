/*
 * Shows the Soulstorm profiles of the current directory and keeps them in step with it. Page and
 * path change messages both trigger a reload, which points the profile manager at the directory's
 * profile folder and copies its list and current profile into bindable properties. Selecting a
 * profile writes that choice back through the manager.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Views.Pages;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using Serilog;
using System;
using System.Collections.Generic;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

public sealed partial class ProfilesComponentViewModel : ComponentViewModelBase
{
	[ObservableProperty]
	private List<SoulstormProfileModel> _profiles;

	[ObservableProperty]
	private SoulstormProfileModel _currentProfile;

	private readonly SoulstormProfileManager _profileManager;

	[ObservableProperty]
	private bool _areProfilesVisible = Options.CurrentDir is not null;

	public ProfilesComponentViewModel(SoulstormProfileManager profileManager)
	{
		_profileManager = profileManager;

		WeakReferenceMessenger.Default.Register<PageChangedMessage>(this, (_, _) =>
		{
			ReloadProfiles();
		});

		WeakReferenceMessenger.Default.Register<PathChangedMessage>(this, (_, _) =>
		{
			ReloadProfiles();
		});
	}

	private void ReloadProfiles()
	{
		// With no directory, the profiles list, the selection and the visibility flag stay as they
		// were.
		if (Options.CurrentDir is null)
		{
			return;
		}

		// The directory must change before Profiles and CurrentProfile are read, or they would
		// still describe the previous folder.
		_profileManager.ChangeProfilesDir(Options.CurrentDir.ProfilesDir);
		Profiles = _profileManager.Profiles;
		CurrentProfile = _profileManager.CurrentProfile;
		AreProfilesVisible = true;
	}

	public void OpenCurrentProfileFolder()
	{
		CoreUtils.OpenPath(CurrentProfile.DirPath);
	}

	partial void OnCurrentProfileChanged(SoulstormProfileModel value)
	{
		// A null selection is ignored rather than saved as the current profile.
		if (value is null)
		{
			return;
		}
		// Failures are only logged, so the new selection stays shown even if it was not saved.
		try
		{
			SoulstormProfileManager.SetCurrentProfile(Options.CurrentDir, value);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Profile was not set");
		}
	}
}
