/*
 * Backs app-wide commands: play is passed to the footer view model, exit shuts down the desktop
 * lifetime, and the toggle hides or shows the main window, saving its state before hiding so a
 * later show restores it.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using Serilog;

namespace GarnoTec.Client.UI.Views;

public sealed class AppViewModel : ViewModelBase
{
    private readonly FooterComponentViewModel _footerVm;

    internal WindowState LastWindowState { get; set; } = WindowState.Normal;

    public AppViewModel(FooterComponentViewModel footerVm)
    {
        _footerVm = footerVm;
    }

    public void Play()
    {
        _footerVm.LaunchSoulstorm();
    }

    public void Exit()
    {
        Log.Information("Shutdown...");
        App.ClassicLifetime.Shutdown();
    }

    public void ToggleVisibility()
    {
        var mainWindow = App.MainWindow;

        // A hidden or minimized window counts as not shown, so it gets restored to the saved state
        // rather than hidden.
        if (mainWindow.IsVisible && mainWindow.WindowState != WindowState.Minimized)
        {
            LastWindowState = mainWindow.WindowState;
            mainWindow.Hide();
            return;
        }
        
        mainWindow.WindowState = LastWindowState;
        mainWindow.Show();
    }
}
