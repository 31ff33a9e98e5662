/*
 * Maps page control whose constructor loads its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages.Maps;

public partial class MapsPage : UserControl
{
    public MapsPage()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
