/*
 * Backs the general settings panel. Most toggles read and write the shared static Options object
 * directly, so the view model keeps no copies of their values. Theme and language changes also
 * apply themselves through App before being stored. Other methods clear the map image cache, copy
 * the hardware id to the clipboard, open the Windows Event Viewer, and open the app folder. Their
 * outcomes are reported through progress tasks or the log.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Enums;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;
using Serilog;

namespace GarnoTec.Client.UI.Views.Pages.Settings.Components;

public sealed partial class SettingsGeneralComponentViewModel : ComponentViewModelBase
{
    /// <summary>
    /// XPath event query. Its {0} slot receives a UTC timestamp, so only events created at or after
    /// that time match.
    /// </summary>
    private const string EventViewerDateFilter = "*[System[TimeCreated[@SystemTime>='{0}']]]";
    private readonly LocaleManager _localeManager;
    private readonly ProgressTasksComponentViewModel _progressTasks;
    private readonly IHwidProvider _hwidProvider;
    private readonly IClipboardService _clipboardService;

    /// <summary>
    /// Lists every enum value once, so the selector offers all themes and languages without keeping
    /// a separate list.
    /// </summary>
    public static AppThemes[] Themes { get; } = Enum.GetValues<AppThemes>();
    public static AppLanguages[] Languages { get; } = Enum.GetValues<AppLanguages>();

    /// <summary>
    /// Starts enabled.
    /// </summary>
    [ObservableProperty] private bool _isDeleteCacheEnabled = true;

    public SettingsGeneralComponentViewModel(LocaleManager localeManager,
        ProgressTasksComponentViewModel progressTasks, IHwidProvider hwidProvider, IClipboardService clipboardService)
    {
        _localeManager = localeManager;
        _progressTasks = progressTasks;
        _hwidProvider = hwidProvider;
        _clipboardService = clipboardService;
    }

    /// <summary>
    ///     When closing, GarnoTec will hide to system tray
    /// </summary>
    public bool CloseToTray
    {
        get => Options.TrayHideOnClose;
        set => Options.TrayHideOnClose = value;
    }

    /// <summary>
    ///     Chat window flashing, when its not activated.
    /// </summary>
    public bool EnableChatFlash
    {
        get => Options.ChatFlash;
        set => Options.ChatFlash = value;
    }

    /// <summary>
    ///     Play new message sound in chat and pm chat.
    /// </summary>
    public bool EnableChatSound
    {
        get => Options.ChatSound;
        set => Options.ChatSound = value;
    }

    /// <summary>
    ///     Selected app theme.
    /// </summary>
    public static AppThemes SelectedTheme
    {
        get => Options.Theme;
        set
        {
            // Skips reapplying the theme and writing a log entry when the same value is set again.
            if (Options.Theme == value) return;

            // Applies the theme through App before Options stores it.
            App.SetTheme(value);
            Options.Theme = value;
            Log.Debug("Theme changed to: {Value}", value);
        }
    }

    /// <summary>
    ///     Selected language.
    /// </summary>
    public static AppLanguages SelectedLanguage
    {
        get => Options.Lang;
        set
        {
            // Skips reloading the language when the value is unchanged.
            if (Options.Lang == value) return;

            App.SetLanguage(value);
            Options.Lang = value;

            Log.Debug("Language changed to: {Value}", value);
        }
    }

    /// <summary>
    ///     Returns formatted cache size
    /// </summary>
    public string FormattedCacheSize => CoreExtensions.BytesLengthToString(AppDataUtils.GetCacheSize());

    /// <summary>
    ///     Enable caching map image.
    /// </summary>
    public bool CacheMapImage
    {
        get => Options.CacheMapImage;
        set => Options.CacheMapImage = value;
    }

    /// <summary>
    ///     Delete cached map images
    /// </summary>
    public void DeleteCache()
    {
        AppDataUtils.DeleteCache();
        // Raises the change notification so bindings read the size again after the files are
        // removed.
        OnPropertyChanged(nameof(FormattedCacheSize));
    }

    /// <summary>
    ///     Copies hwid into clipboard.
    /// </summary>
    public async Task CopyHwid()
    {
        try
        {
            // Builds the id from the provider, converts it to text, and copies it. An exception
            // from any of these steps lands in the catch below.
            await _clipboardService.CopyTextAsync(_hwidProvider.GenerateHwid().ToHWID().ToString());
            _progressTasks.AttachInfoTask(InfoTask.Info(_localeManager["InfoTask.Info.Copied"], null, 1500, null));
        }
        catch (Exception e)
        {
            // Every exception is logged and reported as a missing clipboard provider, whatever its
            // actual cause.
            Log.Error(e, "Clipboard was not found");
            _progressTasks.AttachInfoTask(
                InfoTask.Error(_localeManager["InfoTask.Error.CopyFailed"], _localeManager["InfoTask.Error.CouldntFindClipboardProvider"], 5000, null));
        }
    }

    /// <summary>
    ///     Opens windows event viewer.
    /// </summary>
    public void OpenEventViewer()
    {
        try
        {
            var startInfo = new ProcessStartInfo { FileName = "eventvwr" };
            // Produces /c:Application /f:"filter". The timestamp is seven days before the current
            // UTC time, written with seven fractional digits and a Z suffix, so only the last week
            // of Application log events is shown.
            startInfo.Arguments = "/c:Application /f:\"" +
                                  string.Format(EventViewerDateFilter,
                                      DateTime.UtcNow
                                          .AddDays(-7)
                                          .ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ")) +
                                  "\"";
            startInfo.CreateNoWindow = true;
            // Starts eventvwr directly rather than through the shell.
            startInfo.UseShellExecute = false;

            Process.Start(startInfo);
        }
        catch (Exception e)
        {
            // A failed launch is logged only, and the user is not shown an error.
            Log.Error(e, "Cant open event viewer");
        }
    }

    /// <summary>
    ///     Opens Dow OnlineRoot folder.
    /// </summary>
    public void OpenGarnoTecFolder()
    {
        // Hands the configured folder path to CoreUtils to open.
        CoreUtils.OpenPath(Config.GarnoTecFolder);
    }
}
