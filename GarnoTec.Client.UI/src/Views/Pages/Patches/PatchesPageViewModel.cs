/*
 * Declares the Patches page, titled from the localized "Tabs.Patches" string and docked left,
 * which exposes an injected patch manager component view model as a generated observable property
 * for binding.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Pages.Patches.Components;

namespace GarnoTec.Client.UI.Views.Pages.Patches;

public partial class PatchesPageViewModel : PageViewModelBase
{
    public PatchesPageViewModel(PatchManagerComponentViewModel patchManagerComponent, LocaleManager localeManager) :
        base(localeManager["Tabs.Patches"], null, Dock.Left)
    {
        _patchManagerComponent = patchManagerComponent;
    }

    [ObservableProperty] private PatchManagerComponentViewModel _patchManagerComponent;
}
