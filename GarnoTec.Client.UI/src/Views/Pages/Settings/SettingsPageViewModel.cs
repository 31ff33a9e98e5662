/*
 * Settings page view model that passes three values to PageViewModelBase: the "Tabs.Settings"
 * locale entry, the "Icons.Settings" geometry resource and Dock.Right. It exposes the two injected
 * settings component view models as observable properties.
 */
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Pages.Settings.Components;
using GarnoTec.ClientCore.Interfaces;

namespace GarnoTec.Client.UI.Views.Pages.Settings;

public sealed partial class SettingsPageViewModel(
    SettingsGeneralComponentViewModel settingsGeneralComponent,
    SettingsDowSsComponentViewModel settingsDowSsComponent,
    LocaleManager localeManager,
    IResourceService resourceService)
    : PageViewModelBase(
        localeManager["Tabs.Settings"],
        resourceService.Get<StreamGeometry>("Icons.Settings"),
        Dock.Right)
{
    /// <summary>
    /// The toolkit generates public properties that raise change notifications, so assigning a new
    /// component updates bound views.
    /// </summary>
    [ObservableProperty] private SettingsGeneralComponentViewModel _settingsGeneralComponent = settingsGeneralComponent;
    [ObservableProperty] private SettingsDowSsComponentViewModel _settingsDowSsComponent = settingsDowSsComponent;
}
