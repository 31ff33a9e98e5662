/*
 * Avalonia user control whose constructor builds its content from XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages
{
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            // Without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
