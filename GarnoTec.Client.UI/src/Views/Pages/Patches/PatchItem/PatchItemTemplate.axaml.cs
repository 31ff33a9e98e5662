using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Pages.Patches.PatchItem;

public partial class PatchItemTemplate : UserControl
{
    public PatchItemTemplate()
    {
        // Loads the markup; its switch needs both CurrentDirIsNotNull and IsEnabled true.
        this.InitializeComponent();
    }
}
