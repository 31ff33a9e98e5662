/*
 * Page control whose constructor builds its visual content by loading the associated XAML markup
 * through Avalonia.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages;

public class MainPage : UserControl
{
    public MainPage()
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
