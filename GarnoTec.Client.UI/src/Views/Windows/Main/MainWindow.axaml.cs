/*
 * Main application window that, on Windows 10 or later, swaps the system chrome for its own
 * visible title bar, and, when the tray option is set, cancels closing and hides instead, first
 * storing its window state on the shared AppViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Util;
using System;

namespace GarnoTec.Client.UI.Views.Windows.Main;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
            
        // If OS is Windows 10 or later, apply custom title bar
        if (OperatingSystem.IsWindowsVersionAtLeast(10))
        {
            EnableCustomTitleBar();
        }
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (Options.TrayHideOnClose)
        {
            // Set last window state.
            Di.Get<AppViewModel>().LastWindowState = WindowState;

            // Hide window.
            e.Cancel = true;

            Hide();
        }

        // The base handler still runs, and when hiding it receives arguments that are already
        // cancelled.
        base.OnClosing(e);
    }
        
    private void EnableCustomTitleBar()
    {
        customTitleBar.IsVisible = true;
        // A hint of -1 asks the platform for its default title bar height.
        ExtendClientAreaTitleBarHeightHint = -1;
        ExtendClientAreaToDecorationsHint = true;
        ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
        Padding = new Thickness(7);
        Background = null!;
    }
}
