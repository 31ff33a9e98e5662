/*
 * Avalonia user control whose constructor loads its XAML-defined layout through
 * AvaloniaXamlLoader.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Components
{
    public class ProgressTasksComponent : UserControl
    {
        public ProgressTasksComponent()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passing false skips loading the markup, so the control has no XAML-defined content.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }

    }
}
