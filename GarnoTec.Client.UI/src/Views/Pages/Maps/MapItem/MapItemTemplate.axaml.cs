/*
 * Avalonia user control code-behind whose constructor only loads the layout from its paired markup
 * file.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Path = Avalonia.Controls.Shapes.Path;

namespace GarnoTec.Client.UI.Views.Pages.Maps.MapItem;

public partial class MapItemTemplate : UserControl
{
    public MapItemTemplate()
    {
        // Without this call the control stays empty, because all its content is defined in the
        // markup.
        InitializeComponent();
    }
}
