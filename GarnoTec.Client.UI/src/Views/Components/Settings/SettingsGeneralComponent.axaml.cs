/*
 * Avalonia user control with no logic beyond loading its paired markup.
 */
using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Components.Settings;

public partial class SettingsGeneralComponent : UserControl
{
    public SettingsGeneralComponent()
    {
        // Builds the layout from the paired markup; named controls exist only afterward.
        InitializeComponent();
    }
}
