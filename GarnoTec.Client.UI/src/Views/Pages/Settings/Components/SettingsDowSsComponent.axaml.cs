/*
 * Avalonia user control for a settings page, with no behaviour beyond loading its markup.
 */
using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Pages.Settings.Components
{
    public partial class SettingsDowSsComponent : UserControl
    {
        public SettingsDowSsComponent()
        {
            // Builds the control's visual tree from its paired XAML file.
            InitializeComponent();
        }
    }
}
