/*
 * Code-behind for an Avalonia user control that only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Components.Patches;

public partial class PatchManagerComponent : UserControl
{
    public PatchManagerComponent()
    {
        InitializeComponent();
    }
}
