/*
 * Starts the Avalonia application: after loading the XAML it sets the tray data context, applies
 * the saved theme and language, creates the main window and hands it to the desktop lifetime.
 * MainWindow and ClassicLifetime are static so that services such as ClipboardService can reach
 * them. Both are null until startup completes, and ClassicLifetime stays null under a non-desktop
 * lifetime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Windows.Main;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Enums;
using GarnoTec.ClientCore.Util;

namespace GarnoTec.Client.UI.Views;

public partial class App : Application
{
    public static IClassicDesktopStyleApplicationLifetime ClassicLifetime { get; private set; }
    public static Window MainWindow { get; private set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // The tray menu binds to AppViewModel.
        DataContext = Di.Get<AppViewModel>();
        SetTheme(Options.Theme);
        SetLanguage(Options.Lang);

        MainWindow = new MainWindow { DataContext = Di.Get<MainWindowViewModel>() };
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            ClassicLifetime = desktop;
            desktop.MainWindow = MainWindow;
        }

        base.OnFrameworkInitializationCompleted();
    }

    public static void SetTheme(AppThemes theme)
    {
        // Every theme other than SimpleDark maps to Light.
        Current!.RequestedThemeVariant = theme == AppThemes.SimpleDark ? ThemeVariant.Dark : ThemeVariant.Light;
    }

    /// <summary>
    /// Swaps the language dictionary (Views/Locales/&lt;language&gt;.axaml) and refreshes the texts
    /// the code holds.
    /// </summary>
    public static void SetLanguage(AppLanguages language)
    {
        var dictionaries = Current!.Resources.MergedDictionaries;
        // Clearing drops every merged dictionary, not just the old locale, so only the chosen
        // language remains merged afterwards.
        dictionaries.Clear();
        dictionaries.Add(new ResourceInclude((Uri)null)
        {
            Source = new Uri($"avares://{Constants.CurrentAssemblyName}/Views/Locales/{language}.axaml")
        });
        // Runs after the new dictionary is added so that the refreshed texts read the new
        // language.
        Di.Get<LocaleManager>().UpdateAll();
    }
}
