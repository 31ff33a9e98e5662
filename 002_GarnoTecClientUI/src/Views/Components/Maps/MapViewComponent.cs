namespace GarnoTec.Client.UI.Views.Components.Maps;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using GarnoTec.Client.UI.ViewModels.Items;

public partial class MapViewComponent : UserControl
{
    public MapViewComponent()
    {
        // Loads the paired AXAML markup; without it the control shows nothing.
        this.InitializeComponent();
    }
}
