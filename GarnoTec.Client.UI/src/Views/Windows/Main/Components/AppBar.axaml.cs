/*
 * Custom title-bar control whose minimize, maximize and close buttons act on the Window that hosts
 * it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GarnoTec.Client.UI.Models;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

internal sealed partial class AppBar : UserControl
{
    public AppBar()
    {
        // Must run before the subscriptions below, since it loads the markup that creates the
        // named buttons.
        InitializeComponent();
        MinimizeButton.Click += MinimizeWindow;
        MaximizeButton.Click += MaximizeWindow;
        CloseButton.Click += CloseWindow;
    }

    private void MinimizeWindow(object? sender, RoutedEventArgs e)
    {
        // Each handler does nothing unless the visual root is a Window.
        if (VisualRoot is Window window) window.WindowState = WindowState.Minimized;
    }
    
    private void MaximizeWindow(object? sender, RoutedEventArgs e)
    {
        // Normal becomes Maximized; any other state, such as Maximized or FullScreen, returns to
        // Normal.
        if (VisualRoot is Window window) window.WindowState = window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
    }
    
    private void CloseWindow(object? sender, RoutedEventArgs e)
    {
        if (VisualRoot is Window window) window.Close();
    }
}
