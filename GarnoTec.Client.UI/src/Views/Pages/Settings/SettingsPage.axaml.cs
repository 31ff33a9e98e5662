/*
 * Settings page code-behind; the constructor only loads the page's XAML-defined controls.
 */
using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Pages.Settings;

public partial class SettingsPage : UserControl
{
    public SettingsPage()
    {
        InitializeComponent();
    }
}
