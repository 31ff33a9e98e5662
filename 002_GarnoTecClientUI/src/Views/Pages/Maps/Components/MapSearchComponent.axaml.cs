using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages.Maps.Components
{
    public class MapSearchComponent : UserControl
    {
        public MapSearchComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing false skips loading the XAML, leaving the control empty.
        /// </summary>
        public void InitializeComponent(bool loadXaml= true)
        {
            if (loadXaml)
                Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
