/*
 * Page control built from its associated XAML at construction; its layout lives entirely in
 * markup.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages;

public class PatchesPage : UserControl
{
    public PatchesPage()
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
