/*
 * Code-behind for a footer user control whose visual content is loaded from its paired XAML at
 * construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

public partial class FooterComponent : UserControl
{
    #region Constructor

    public FooterComponent()
    {
        // Builds the control's children from that markup.
        InitializeComponent(true);
    }

    #endregion
}
