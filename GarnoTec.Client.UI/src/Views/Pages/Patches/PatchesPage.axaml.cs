using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Pages.Patches;

public partial class PatchesPage : UserControl
{
    public PatchesPage()
    {
        // Loads the markup, which shows the view model's PatchManagerComponent as page content.
        this.InitializeComponent();
    }
}
