/*
 * Tests the settings view models: the general toggles, theme, language, cache and hardware id,
 * then the game's own toggles. Each setter writes Config.OptionsPath at once, so the file is read
 * right after setting. Languages are checked through the shared, localised name of the Maps tab. A
 * reflection read of the console reader's private observer list shows which services listen.
 * Changed values are set back at the end because the view models are shared with other tests.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;
using GarnoTec.Client.UI.Views;
using GarnoTec.Client.UI.Views.Pages.Settings.Components;
using GarnoTec.Client.UI.Views.Windows.Main;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Enums;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;
using GarnoTec.ClientCore.Services;
using Xunit;
using static ClientUI.Tests.TestSetup;

namespace ClientUI.Tests;

public class SettingsPageTests
{
    /// <summary>
    /// Loads a language's resource dictionary straight from the app assembly's avares URI, apart
    /// from the language currently applied.
    /// </summary>
    private static ResourceDictionary Locale(AppLanguages language) =>
        (ResourceDictionary)new ResourceInclude((Uri?)null) { Source = new Uri($"avares://GarnoTec.Client.UI/Views/Locales/{language}.axaml") }.Loaded;

    [AvaloniaFact]
    public void GeneralSettings_AreSaved_ThemeAndLanguagesApply_CacheIsDeleted_AndTheHwidCopied()
    {
        var window = App.MainWindow;
        window.Show();
        var general = Get<SettingsGeneralComponentViewModel>();
        general.CloseToTray = false;
        general.EnableChatSound = false;
        general.EnableChatFlash = true;
        general.CacheMapImage = false;
        var options = File.ReadAllText(Config.OptionsPath);
        // Each setting is saved as a key=value line, e.g. CloseToTray false as
        // trayhideonclose=False.
        foreach (var saved in new[] { "trayhideonclose=False", "chatsound=False", "chatflash=True", "cachemapimage=False" })
            Assert.Contains(saved, options);
        general.CloseToTray = general.EnableChatSound = general.CacheMapImage = true;

        // SelectedTheme is static and switches the application's actual theme variant.
        SettingsGeneralComponentViewModel.SelectedTheme = AppThemes.SimpleDark;
        Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
        SettingsGeneralComponentViewModel.SelectedTheme = AppThemes.SimpleLight;
        Assert.Equal(ThemeVariant.Light, Application.Current.ActualThemeVariant);

        var mapsTab = Get<MainWindowViewModel>().Pages[1].PageName;
        // The Maps tab's name follows the language at once, and each choice is saved as
        // lang=<language>.
        foreach (var (language, maps) in new[] { (AppLanguages.Russian, "Карты"), (AppLanguages.Spanish, "Mapas"), (AppLanguages.English, "Maps") })
        {
            SettingsGeneralComponentViewModel.SelectedLanguage = language;
            Assert.Equal(maps, mapsTab.Value);
            Assert.Contains($"lang={language}", File.ReadAllText(Config.OptionsPath));
        }

        // A 3000-byte file in a cache subfolder makes the shown size non-zero; DeleteCache must
        // remove it and raise PropertyChanged for FormattedCacheSize.
        var cached = Path.Combine(Directory.CreateDirectory(Path.Combine(Config.CacheFolder, "ab")).FullName, "x.gz");
        File.WriteAllBytes(cached, new byte[3000]);
        Assert.NotEqual("0", general.FormattedCacheSize);
        var sizeShown = false;
        general.PropertyChanged += (_, e) => sizeShown |= e.PropertyName == nameof(general.FormattedCacheSize);
        general.DeleteCache();
        Assert.False(File.Exists(cached));
        Assert.True(sizeShown);

        // Both the copy and the clipboard read are awaited by polling; the clipboard must hold the
        // generated HWID text, and an info card keyed InfoTask.Info.Copied appears.
        var copy = general.CopyHwid();
        WaitFor(() => copy.IsCompleted);
        var clipboard = window.Clipboard!.GetTextAsync();
        WaitFor(() => clipboard.IsCompleted);
        Assert.Equal(Get<IHwidProvider>().GenerateHwid().ToHWID().ToString(), clipboard.Result);
        Assert.Contains(Get<ProgressTasksComponentViewModel>().InfoTasks, t => t.Title.Key == "InfoTask.Info.Copied");
    }

    [AvaloniaFact]
    public void EveryOfferedLanguage_HasEveryEnglishText()
    {
        var english = Locale(AppLanguages.English).Keys.ToHashSet();
        foreach (var language in SettingsGeneralComponentViewModel.Languages)
        {
            var texts = Locale(language);
            // Every offered language must have exactly the English keys, none missing or extra,
            // and no blank text.
            Assert.Equal(english.Order(), texts.Keys.Order());
            Assert.All(texts.Values, text => Assert.False(string.IsNullOrWhiteSpace((string)text!)));
        }
    }

    [AvaloniaFact]
    public void SoulstormSettings_AreSaved_AndTheWindowExpanderListensWhileEitherMomentIsOn()
    {
        var dowSs = Get<SettingsDowSsComponentViewModel>();
        dowSs.DisableFog = false;
        dowSs.RevealRandomRaces = true;
        dowSs.TurnOnLobbySound = false;
        dowSs.ShowMmr = false;
        var options = File.ReadAllText(Config.OptionsPath);
        foreach (var saved in new[] { "disablefog=False", "displayrandomraceingame=True", "lobbysoundalert=False", "showmmringame=False" })
            Assert.Contains(saved, options);

        // _observers is private, so reflection reads which observers the console reader holds.
        var listening = (List<ConsoleReaderObserver>)typeof(SoulstormConsoleReaderService)
            .GetField("_observers", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(SoulstormConsoleReaderService.Instance)!;
        // With the lobby sound turned off, the sound-notification service is not among the
        // listeners.
        Assert.DoesNotContain(SoulstormSoundNotificationsService.Instance, listening);
        // The expander listens while either expand setting is on and leaves only when both are
        // off.
        dowSs.ExpandGameOnLoad = true;
        dowSs.ExpandGameOnStart = false;
        Assert.Contains(SoulstormGameExpander.Instance, listening);
        dowSs.ExpandGameOnLoad = false;
        Assert.DoesNotContain(SoulstormGameExpander.Instance, listening);
        dowSs.ExpandGameOnStart = true;
        Assert.Contains(SoulstormGameExpander.Instance, listening);
        // Puts the settings back for later tests.
        dowSs.DisableFog = dowSs.TurnOnLobbySound = dowSs.ShowMmr = dowSs.ExpandGameOnLoad = true;
        dowSs.RevealRandomRaces = false;

        // The lobby alerts open their sounds from the app's resources (playing them needs the game's window).
        foreach (var alert in new[] { ConsoleReaderEvent.PlayerJoined, ConsoleReaderEvent.PlayerLeft, ConsoleReaderEvent.GameStarted })
            SoulstormSoundNotificationsService.Instance.Update(alert);
    }
}
