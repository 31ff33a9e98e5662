/*
 * Code-behind for the About page, whose constructor only loads the layout defined in its markup.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace GarnoTec.Client.UI.Views.Pages.About;

public partial class AboutPage : UserControl
{
    public AboutPage()
    {
        InitializeComponent();
    }
}
