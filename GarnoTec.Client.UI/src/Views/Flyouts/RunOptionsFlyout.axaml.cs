using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Flyouts
{
    public partial class RunOptionsFlyout : UserControl
    {
        public RunOptionsFlyout()
        {
            // Loads the markup, whose compiled bindings expect a RunOptionsFlyoutViewModel DataContext.
            InitializeComponent();
        }
    }
}
