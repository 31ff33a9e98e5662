/*
 * Avalonia user control whose constructor only builds its content from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

public partial class ProfilesComponent : UserControl
{
    public ProfilesComponent()
    {
        InitializeComponent();
    }
}
