/*
 * Avalonia user control whose code-behind only loads its paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages.Maps.Components
{
    public partial class MapSearchComponent : UserControl
    {
        public MapSearchComponent()
        {
            // Builds the child controls from markup; without it the control renders empty.
            InitializeComponent();
        }
    }
}
