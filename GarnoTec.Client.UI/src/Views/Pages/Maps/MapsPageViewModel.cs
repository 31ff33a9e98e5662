/*
 * View model for the maps page: it exposes a search component and a map view component as
 * observable properties for the view to bind to.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Pages.Maps.Components;

namespace GarnoTec.Client.UI.Views.Pages.Maps;

public partial class MapsPageViewModel : PageViewModelBase
{
    [ObservableProperty]
    private MapSearchComponentViewModel _mapSearchComponent;

    [ObservableProperty]
    private MapViewComponentViewModel _mapViewComponent;

    /// <summary>
    /// Both components come in through the constructor, and the base receives the localized
    /// "Tabs.Maps" string, null and Dock.Left.
    /// </summary>
    public MapsPageViewModel(MapViewComponentViewModel mapViewComponent, 
                             MapSearchComponentViewModel mapSearchComponent,
                             LocaleManager localeManager) : base(localeManager["Tabs.Maps"], null, Dock.Left)
    {
        MapSearchComponent = mapSearchComponent;
        MapViewComponent = mapViewComponent;
    }
}
