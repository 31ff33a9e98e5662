/*
 * Keeps the client's settings in static fields and persists them as a plain "key=value" text file
 * at Config.OptionsPath. The static constructor runs Load on first use of the class: Load feeds
 * each line to a handler in s_settings, migrates old files, picks a default game folder and
 * applies the sound and expander states to the console-reader services. Each persisted property
 * setter calls Save, which rebuilds and rewrites the whole file from the fields. Saves asked for
 * while Load is still reading are deferred through s_loading and s_saveAfterLoad.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Communication;

using GarnoTec.ClientCore.Enums;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using Serilog;

namespace GarnoTec.ClientCore;
public static class Options
{
    #region Meta
    /// <summary>
    /// Set only by the "version" handler; if it stays false after all lines are read, Load treats
    /// the file as never migrated and runs TryMigrate from 0.0.0.
    /// </summary>
    private static bool s_versionConfigExists = false;
    // Set while Load reads the lines; a save asked for meanwhile is done once all are read.
    private static bool s_loading;
    private static bool s_saveAfterLoad;
    #endregion

    #region SoulstormOptions
    /// <summary>
    /// Keys compare case-insensitively, so the same folder written with different letter case is
    /// added once and found by SetCurrentDir either way.
    /// </summary>
    public static readonly ConcurrentDictionary<string, SoulstormDirModel> SoulstormLocations = new(StringComparer.InvariantCultureIgnoreCase);
    private static SoulstormDirModel? s_currentDir = null;
    public static readonly ConcurrentDictionary<int, Id32> ModContents = new();
    private static string? s_modStorage = null;
    #endregion

    #region Settings
    private static AppLanguages s_lang = AppLanguages.English;
    private static AppThemes? s_theme = null;

    private static bool s_trayHideOnClose = true;
    private static bool s_masterSound = true;
    private static bool s_chatSound = true;
    private static bool s_cacheMapImage = true;
    private static bool s_lobbySoundAlert = true;
    private static bool s_chatFlash = true;
    private static bool s_disableFog = true;
    private static bool s_displayRandomRaceInGame = false;
    private static bool s_expandGameOnLoad = true;
    private static bool s_expandGameOnStart = true;
    private static bool s_removedLegacyInstallation = false;
    /// <summary>
    /// Defaults to low performance when the machine has fewer than 4 logical processors or a 32-bit
    /// OS; for example, a 2-core machine starts with true until the file says otherwise.
    /// </summary>
    private static bool s_lowPerformance = (Environment.ProcessorCount < 4 || !Environment.Is64BitOperatingSystem);
    private static string s_vlanServerIPEP = Server.VlanServerAddress;
    private static SniffingType s_sniffing = SniffingType.RawSockets;
    private static bool s_showMmrInGame = true;

    /// <summary>
    /// Handlers for each key Load accepts. Load lowercases the key before the lookup, so keys here
    /// must stay lowercase; an unknown key throws KeyNotFoundException, which Load catches and logs
    /// for that line only.
    /// </summary>
    private static readonly Dictionary<string, Action<string>> s_settings = new()
    {
        { "lang", (val) =>
        {
            if(Enum.TryParse(val, true, out AppLanguages lang))
            {
                s_lang = lang;
            }
        }},
        { "theme", (val) =>
        {
            if(Enum.TryParse(val, true, out AppThemes theme))
            {
                s_theme = theme;
            }
        }},
        { "ssloc", (val) =>
        {
            // A leading digit is dropped, so "1C:\Games\Soulstorm" is added as
            // "C:\Games\Soulstorm". An empty value throws on val[0] and is logged by Load as a
            // broken line.
            string loc = char.IsDigit(val[0]) ? val[1..] : val;
            TryAddSoulstormLocation(loc, dontSave: true);
        }},
        { "defssloc", (val) =>
        {
            string loc = val.Trim();
            if(GameSearcher.IsGameLocation(loc))
            {
                // The add may return false when the folder is already known; the indexer below
                // still finds it. Setting CurrentDir calls Save, which Load defers until all lines
                // are read.
                TryAddSoulstormLocation(loc, true);
                CurrentDir = SoulstormLocations[loc];
                Log.Verbose("Default location is: {DefaultSS}", CurrentDir.Location);
            }
            else
            {
                Log.Verbose("No default location was found");
            }
        }},
        { "modstorage", (val) =>
        {
            if(Directory.Exists(val))
            {
                s_modStorage = val;
            }
        }},
        { "modcontent", (val) =>
        {
            string[] parts = val.Split('|');
            // The value reads as "modId|hash", e.g. "12|abc" stores Id32.FromString("abc") under
            // 12. A missing bar or a non-numeric id throws and only this line is skipped.
            ModContents[int.Parse(parts[0])] = Id32.FromString(parts[1]);
        }},
        { "trayhideonclose", (val) => s_trayHideOnClose = bool.Parse(val) },
        { "chatsound", (val) => s_chatSound = bool.Parse(val) },
        { "cachemapimage", (val) => s_cacheMapImage = bool.Parse(val) },
        { "chatflash", (val) => s_chatFlash = bool.Parse(val) },
        { "displayrandomraceingame", (val) => s_displayRandomRaceInGame = bool.Parse(val) },
        { "removedlegacyinstallation", (val) => s_removedLegacyInstallation = bool.Parse(val) },
        { "disablefog", (val) => s_disableFog = bool.Parse(val) },
        { "lobbysoundalert", (val) => s_lobbySoundAlert = bool.Parse(val) },
        { "expandgameonload", (val) => s_expandGameOnLoad = bool.Parse(val) },
        { "expandgameonstart", (val) => s_expandGameOnStart = bool.Parse(val) },
        { "showmmringame", (val) => s_showMmrInGame = bool.Parse(val) },
        { "sniffing", (val) => Enum.TryParse(val, out s_sniffing) },
        { "lowperformance", (val) => s_lowPerformance = bool.Parse(val) },
        { "vlanserveripep", (val) => s_vlanServerIPEP = val },
        { "version", (val) =>
        {
            s_versionConfigExists = true;
            // An unparsable version gives a null oldVersion, which still goes to TryMigrate. A
            // matching version skips migration, and Save always writes the current version, so a
            // migration runs once per upgrade.
            if(!System.Version.TryParse(val, out System.Version? oldVersion) || oldVersion != global::Version.StructuredVersion)
            {
                TryMigrate(oldVersion);
            }
        }}
    };
    #endregion

    #region Constructors
    /// <summary>
    /// Any first touch of the class, even reading a property, loads the file before returning.
    /// </summary>
    static Options()
    {
        Load();
    }
    #endregion

    #region Actions
    ///////////////////////////////////////////////////////////////////////////
    // General
    ///////////////////////////////////////////////////////////////////////////
    public static SoulstormDirModel? CurrentDir
    {
        get => s_currentDir;
        // The outgoing folder's game settings are saved before the new one's are loaded, and
        // assigning the same folder again still repeats this cycle and Save.
        set
        {
            s_currentDir?.TrySaveGarnotecGameSettings();

            s_currentDir = value;
            s_currentDir?.TryLoadGarnotecGameSettings();
            s_currentDir?.RefreshPatchesState();
            Save();
        }
    }

    /// <summary>
    /// Returns true only when the trimmed path is a game folder and was not already listed; the
    /// short-circuit means no model is built for non-game folders. dontSave lets Load add locations
    /// without rewriting the file mid-read. Any exception is logged and reported as false.
    /// </summary>
    public static bool TryAddSoulstormLocation(string location, bool dontSave = false)
    {
        try
        {
            location = location.Trim();
            bool tryAddResult = GameSearcher.IsGameLocation(location)
                && SoulstormLocations.TryAdd(location, new(location));
            if(tryAddResult && !dontSave)
            {
                Save();
            }
            return tryAddResult;
        }
        catch(Exception e)
        {
            Log.Error(e, "Failed to add soulstorm location at {Location}", location);
            return false;
        }
    }

    /// <summary>
    /// An unknown location is ignored and leaves CurrentDir as it was.
    /// </summary>
    public static void SetCurrentDir(string location)
    {
        if(SoulstormLocations.TryGetValue(location, out var dir))
        {
            CurrentDir = dir;
        }
    }

    public static void AddModContent(int modId, Id32 modContentHash)
    {
        ArgumentNullException.ThrowIfNull(modContentHash);

        // Saves only when the mod is new or its hash changed, so repeating the same hash does not
        // rewrite the file.
        if(!ModContents.TryGetValue(modId, out var val) || val != modContentHash)
        {
            ModContents[modId] = modContentHash;
            Save();
        }
    }

    public static string? ModStorage
    {
        get => s_modStorage;
        set
        {
            s_modStorage = value;
            Save();
        }
    }
    #endregion

    #region Settings
    ///////////////////////////////////////////////////////////////////////////
    // Global
    ///////////////////////////////////////////////////////////////////////////
    public static AppLanguages Lang
    {
        get => s_lang;
        set
        {
            s_lang = value;
            Save();
        }
    }

    public static AppThemes Theme
    {
        // A null theme means following the OS light or dark mode, read from the registry on each
        // get; Save leaves the theme line out while it is null so this holds across restarts.
        get => s_theme ?? GetDefaultTheme();
        set
        {
            s_theme = value;
            Save();
        }
    }

    public static bool TrayHideOnClose
    {
        get => s_trayHideOnClose;
        set
        {
            s_trayHideOnClose = value;
            Save();
        }
    }

    /// <summary>
    /// Unlike the other settings, this is neither written by Save nor has a key in s_settings, so
    /// it lasts only for the running process and starts true each time.
    /// </summary>
    public static bool MasterSound
    {
        get => s_masterSound;
        set => s_masterSound = value;
    }

    public static bool ChatSound
    {
        get => s_chatSound;
        set
        {
            s_chatSound = value;
            Save();
        }
    }

    public static bool CacheMapImage
    {
        get => s_cacheMapImage;
        set
        {
            s_cacheMapImage = value;
            Save();
        }
    }

    public static bool LobbySoundAlert
    {
        get => s_lobbySoundAlert;
        set
        {
            s_lobbySoundAlert = value;
            Save();
        }
    }

    public static bool ChatFlash
    {
        get => s_chatFlash;
        set
        {
            s_chatFlash = value;
            Save();
        }
    }

    public static bool DisableFog
    {
        get => s_disableFog;
        set
        {
            s_disableFog = value;
            Save();
        }
    }

    public static bool DisplayRandomRaceInGame
    {
        get => s_displayRandomRaceInGame;
        set
        {
            s_displayRandomRaceInGame = value;
            Save();
        }
    }

    public static bool ExpandGameOnLoad
    {
        get => s_expandGameOnLoad;
        set
        {
            s_expandGameOnLoad = value;
            Save();
        }
    }

    public static bool ExpandGameOnStart
    {
        get => s_expandGameOnStart;
        set
        {
            s_expandGameOnStart = value;
            Save();
        }
    }

    public static bool RemovedLegacyInstallation
    {
        get => s_removedLegacyInstallation;
        set
        {
            s_removedLegacyInstallation = value;
            Save();
        }
    }

    public static bool LowPerformance
    {
        get => s_lowPerformance;
        set
        {
            s_lowPerformance = value;
            Save();
        }
    }

    public static string VlanServerIPEP
    {
        get => s_vlanServerIPEP;
        set
        {
            s_vlanServerIPEP = value;
            Save();
        }
    }

    public static SniffingType Sniffing
    {
        get => s_sniffing;
        set
        {
            s_sniffing = value;
            Save();
        }
    }

    public static bool ShowMmrInGame
    {
        get => s_showMmrInGame;
        set
        {
            s_showMmrInGame = value;
            Save();
        }
    }
    #endregion

    #region Save/Load
    public static void Save()
    {
        // Saved now, the file would lose the lines Load has still to read (after a default
        // location or a migration), so Load saves once it has read them all.
        if(s_loading)
        {
            s_saveAfterLoad = true;
            return;
        }
        try
        {

            StringBuilder sb = new();
            // Each fixed setting is written on every save; bools and enums go out through
            // ToString, which the parsers in s_settings read back.
            sb.AppendLine($"lang={s_lang}");
            sb.AppendLine($"trayhideonclose={s_trayHideOnClose}");
            sb.AppendLine($"chatsound={s_chatSound}");
            sb.AppendLine($"cachemapimage={s_cacheMapImage}");
            sb.AppendLine($"chatflash={s_chatFlash}");
            sb.AppendLine($"removedlegacyinstallation={s_removedLegacyInstallation}");
            sb.AppendLine($"disablefog={s_disableFog}");
            sb.AppendLine($"lobbysoundalert={s_lobbySoundAlert}");
            sb.AppendLine($"expandgameonload={s_expandGameOnLoad}");
            sb.AppendLine($"expandgameonstart={s_expandGameOnStart}");
            sb.AppendLine($"lowperformance={s_lowPerformance}");
            sb.AppendLine($"vlanserveripep={s_vlanServerIPEP}");
            sb.AppendLine($"sniffing={s_sniffing}");
            sb.AppendLine($"showmmringame={s_showMmrInGame}");
            sb.AppendLine($"displayrandomraceingame={s_displayRandomRaceInGame}");
            sb.AppendLine($"version={(global::Version.StructuredVersion)}");

            // Optional lines follow the fixed ones and appear only when their value is set, so a
            // null field just drops its line and Load keeps the default.
            foreach(var ssLocation in SoulstormLocations)
            {
                sb.AppendLine($"ssloc={ssLocation.Key}");
            }
            if(s_theme != null)
            {
                sb.AppendLine($"theme={s_theme}");
            }
            if(s_currentDir != null)
            {
                sb.AppendLine($"defssloc={s_currentDir.Location}");
            }
            if(s_modStorage != null)
            {
                sb.AppendLine($"modstorage={s_modStorage}");
            }
            foreach(var modContent in ModContents)
            {
                sb.AppendLine($"modcontent={modContent.Key}|{modContent.Value}");
            }

            // The whole file is replaced on each save, so any line not written here is gone
            // afterwards. On the first start Load saves before the app folder is made.
            Directory.CreateDirectory(Config.GarnoTecFolder);
            File.WriteAllText(Config.OptionsPath, sb.ToString());
        }
        catch(Exception e)
        {
            Log.Error(e, "Error while saving options");
        }
    }

    public static void Load()
    {
        try
        {
            // On the first start there is no file yet; the defaults stand and are saved below.
            var lines = File.Exists(Config.OptionsPath) ? File.ReadAllLines(Config.OptionsPath) : [];
            // Raised only after the file has been read, so an exception in reading leaves it
            // false.
            s_loading = true;
            foreach(var line in lines)
            {
                try
                {
                    // The key is split at the first '=' and lowercased, while the value comes from
                    // the original line so paths and hashes keep their case. A line without '='
                    // gives index -1, the slice throws, and the line is logged and skipped.
                    var settingsKeyPart = line.ToLower().AsSpan();
                    int separatorIndex = settingsKeyPart.IndexOf('=');
                    string key = settingsKeyPart[..separatorIndex].Trim().ToString();
                    string value = line[(separatorIndex + 1)..].Trim().ToString();
                    s_settings[key](value);
                }
                catch(Exception e)
                {
                    Log.Error(e, "Error while loading options. Broken settings line:{Line}", line);
                }
            }
            s_loading = false;
            // One deferred save covers every Save asked for by handlers during the read, such as
            // from defssloc or a migration.
            if(s_saveAfterLoad)
            {
                s_saveAfterLoad = false;
                Save();
            }

            // If the version key is missing it means that the initial migration did not happen
            if(!s_versionConfigExists)
            {
                TryMigrate(new(0, 0, 0));
            }
            // With no defssloc line, the first stored location becomes current; the enumeration
            // order of the concurrent dictionary decides which one.
            if(s_currentDir == null && SoulstormLocations.IsNotEmpty())
            {
                CurrentDir = SoulstormLocations.First().Value;
            }

            // Turned on or off from the loaded settings; this runs after defaults and migrations
            // so the services see the final values.
            SoulstormSoundNotificationsService.Instance.ChangeState(SoulstormConsoleReaderService.Instance, s_lobbySoundAlert);
            SoulstormGameExpander.Instance.ChangeState(SoulstormConsoleReaderService.Instance, SoulstormGameExpander.IsAnyExpandSettingEnabled());
        }
        catch(Exception e)
        {
            Log.Error(e, "Error while applying options");
        }
    }
    #endregion

    #region Other
    private static void TryMigrate(System.Version? oldVersion)
    {
        try
        {
            // System.Version's <= operator treats a null left side as smaller than any version, so
            // an unreadable version also gets this reset. Save then records the current version;
            // during Load that save is deferred.
            if(oldVersion <= new System.Version(2, 8, 0))
            {
                s_showMmrInGame = true;
            }
            Save();
        }
        catch(Exception e)
        {
            Log.Error(e, $"Error while migrating from {oldVersion} to {(global::Version.StructuredVersion)}");
        }
    }

    private static AppThemes GetDefaultTheme()
    {
        try
        {
            // Windows keeps AppsUseLightTheme at 0 for dark mode. A missing value yields the
            // default 1 and a non-integer value yields null, both giving the light theme.
            int? isLight = Registry
                .GetValue(
                    "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize",
                    "AppsUseLightTheme", 1)
                as int?;
            return isLight == 0 ? AppThemes.SimpleDark : AppThemes.SimpleLight;
        }
        catch(Exception e)
        {
            Log.Error(e, "Error while getting default dark\\light mode from OS");
        }
        // Reached only when reading the registry threw; light is the fallback.
        return AppThemes.SimpleLight;
    }
    #endregion
}
