/*
 * Page control whose constructor loads its associated XAML markup; passing false to
 * InitializeComponent skips loading.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages;

public class MapsPage : UserControl
{
    public MapsPage()
    {
        InitializeComponent();
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
