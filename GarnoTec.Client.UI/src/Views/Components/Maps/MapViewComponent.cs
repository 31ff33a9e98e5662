/*
 * Avalonia user control whose constructor loads its layout from the paired markup file.
 */
namespace GarnoTec.Client.UI.Views.Pages.Maps.Components;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

public partial class MapViewComponent : UserControl
{
    public MapViewComponent()
    {
        this.InitializeComponent();
    }
}
