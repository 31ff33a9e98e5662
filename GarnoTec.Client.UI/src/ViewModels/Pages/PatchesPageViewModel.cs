/*
 * Builds the Patches page, titling its tab with the locale text for "Tabs.Patches" and exposing
 * the injected patch manager component for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.ViewModels.Components.Patches;

namespace GarnoTec.Client.UI.ViewModels.Pages;

public partial class PatchesPageViewModel : PageViewModelBase
{
    /// <summary>
    /// The toolkit generates a notifying PatchManagerComponent property from this field.
    /// </summary>
    [ObservableProperty] private PatchManagerComponentViewModel _patchManagerComponent;
    public PatchesPageViewModel(PatchManagerComponentViewModel patchManagerComponent, LocaleManager localeManager) :
        base(localeManager.GetLocalizedText("Tabs.Patches"))
    {
        _patchManagerComponent = patchManagerComponent;
    }
}
