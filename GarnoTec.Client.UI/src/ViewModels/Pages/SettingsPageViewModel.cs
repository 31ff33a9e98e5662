/*
 * Settings tab page that holds two settings component view models, the general one and the DowSs
 * one, both supplied through the constructor. The base constructor receives the localized tab
 * title from "Tabs.Settings", an icon geometry resolved by the resource key "Icons.Settings", and
 * Dock.Right for where the tab is placed.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.ViewModels.Components.Settings;
using GarnoTec.ClientCore.Interfaces;

namespace GarnoTec.Client.UI.ViewModels.Pages;

public sealed partial class SettingsPageViewModel : PageViewModelBase
{
    [ObservableProperty]
    private SettingsGeneralComponentViewModel _settingsGeneralComponent;

    [ObservableProperty]
    private SettingsDowSsComponentViewModel _settingsDowSsComponent;

    public SettingsPageViewModel(
            SettingsGeneralComponentViewModel settingsGeneralComponent,
            SettingsDowSsComponentViewModel settingsDowSsComponent,
            LocaleManager localeManager,
            IResourceService resourceService)
            : base(
                    localeManager.GetLocalizedText("Tabs.Settings"),
                    resourceService.Get<Avalonia.Media.StreamGeometry>("Icons.Settings"),
                    Dock.Right)
    {
        // Assigns the backing fields directly, which bypasses the generated setters, so no
        // property change notifications are raised during construction.
        _settingsGeneralComponent = settingsGeneralComponent;
        _settingsDowSsComponent = settingsDowSsComponent;
    }
}
