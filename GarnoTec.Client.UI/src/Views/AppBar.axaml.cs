/*
 * Code-behind for a custom title bar whose buttons minimize, toggle maximize and close the window
 * hosting the control, reached through VisualRoot.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views;

internal sealed partial class AppBar : UserControl
{
    public AppBar()
    {
        InitializeComponent();
        MinimizeButton.Click += MinimizeWindow;
        MaximizeButton.Click += MaximizeWindow;
        CloseButton.Click += CloseWindow;
    }

    private void MinimizeWindow(object sender, RoutedEventArgs e)
    {
        (VisualRoot as Window)!.WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// Only Normal switches to Maximized; every other state, including Maximized, returns to
    /// Normal.
    /// </summary>
    private void MaximizeWindow(object sender, RoutedEventArgs e)
    {
        Window window = (VisualRoot as Window)!;

        window.WindowState = window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        (VisualRoot as Window)!.Close();
    }
}
