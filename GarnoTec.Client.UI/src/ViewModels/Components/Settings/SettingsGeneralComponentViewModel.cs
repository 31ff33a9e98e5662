/*
 * Exposes the general application settings as bindable properties that read and write the shared
 * options. Theme and language setters skip unchanged values, otherwise apply the change to the
 * running app and log it. Index properties map list selections to themes and languages. Cache size
 * is computed on each read and refreshed after the cache is deleted.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.ViewModels.Pages;
using GarnoTec.Client.UI.Views;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Enums;
using GarnoTec.ClientCore.Util;
using Serilog;
using System;
using System.Diagnostics;

namespace GarnoTec.Client.UI.ViewModels.Components.Settings;

public sealed partial class SettingsGeneralComponentViewModel : PageComponentViewModelBase<SettingsPageViewModel>
{
    /// <summary>
    /// The array order is the theme list's order: index 0 is Seraphim, index 1 is Necron.
    /// </summary>
    private static readonly AppThemes[] s_themes = new[] { AppThemes.Seraphim, AppThemes.Necron };
    [ObservableProperty] private bool _isDeleteCacheEnabled = true;

    public SettingsGeneralComponentViewModel()
    {
    }

    public bool CloseToTray
    {
        get => Options.TrayHideOnClose;
        set => Options.TrayHideOnClose = value;
    }

    public bool EnableChatFlash
    {
        get => Options.ChatFlash;
        set => Options.ChatFlash = value;
    }

    public bool EnableChatSound
    {
        get => Options.ChatSound;
        set => Options.ChatSound = value;
    }

    public AppThemes Theme
    {
        get => Options.Theme;
        set
        {
            // An unchanged value returns early, so the theme is not applied again and nothing is
            // logged.
            if (Options.Theme == value)
            {
                return;
            }
            Options.Theme = value;
            App.SetTheme(value);
            Log.Information("Theme changed to: {Value}", value);
        }
    }

    public int SelectedThemeIndex
    {
        // Returns -1 when the theme is not in the array; the setter throws
        // IndexOutOfRangeException for any index outside 0..1.
        get => Array.IndexOf(s_themes, Theme);
        set => Theme = s_themes[value];
    }

    public AppLanguages Language
    {
        get => Options.Lang;
        set
        {
            if (Options.Lang == value)
            {
                return;
            }
            Options.Lang = value;
            App.SetLanguage(value);
            Log.Information("Language changed to: {Value}", value);
        }
    }

    public int SelectedLanguageIndex
    {
        // The index is the enum's numeric value, so the language list must be in the same order as
        // the enum values.
        get => (int)Language;
        set => Language = (AppLanguages)value;
    }

    /// <summary>
    /// Reads the cache size from disk on every access, so the displayed value only updates when a
    /// change is raised.
    /// </summary>
    public string FormattedCacheSize => BytesFormatter.Format(AppDataUtils.GetCacheSize());

    public bool CacheMapImage
    {
        get => Options.CacheMapImage;
        set => Options.CacheMapImage = value;
    }

    public void OpenGarnoTecFolder()
    {
        Process.Start("explorer.exe", Config.GarnoTecFolder);
    }

    public void DeleteCache()
    {
        AppDataUtils.DeleteCache();
        // The size is raised again after deletion so bound views re-read it.
        OnPropertyChanged(nameof(FormattedCacheSize));
    }
}
