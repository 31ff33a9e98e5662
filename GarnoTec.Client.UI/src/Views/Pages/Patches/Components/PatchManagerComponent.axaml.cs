/*
 * Patch manager control; its constructor only loads its XAML markup into the instance.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages.Patches.Components;

public partial class PatchManagerComponent : UserControl
{
    public PatchManagerComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
