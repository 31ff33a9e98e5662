/*
 * Represents one game install folder. The constructor derives fixed paths under it, identifies the
 * game version from the executable, and loads the per-folder settings JSON, creating it when
 * needed. Patch-state checks run lazily on the thread pool and are cached as tasks until
 * RefreshPatchesState replaces them. Equality and hashing use Location ignoring case, so two
 * instances for the same folder compare equal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using GarnoTec.Client.ClientHookCommon.PortableExecutable;
using GarnoTec.ClientCore.Const;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Util;
using Serilog;

namespace GarnoTec.ClientCore.Models;

public sealed class SoulstormDirModel
{
    public readonly string ExePath;
    public readonly string LocalIniPath;
    public readonly string MapsDir;
    public readonly string ProfilesDir;
    public readonly string ReplaysDir;
    public readonly string GarnotecSettingsPath;

    /// <summary>
    /// The order matters: the settings path must be set before TryLoadGarnotecGameSettings reads
    /// it. Construction reads the whole executable and may write a default settings file.
    /// </summary>
    public SoulstormDirModel(string location)
    {
        Location = location;
        ExePath = Path.Combine(Location, "Soulstorm.exe");
        LocalIniPath = Path.Combine(Location, "Local.ini");
        MapsDir = Path.Combine(Location, SoulstormPaths.MapsDir);
        ProfilesDir = Path.Combine(Location, "Profiles");
        ReplaysDir = Path.Combine(Location, "Playback");
        GarnotecSettingsPath = Path.Combine(Location, "garnotecSettings.json");
        GameVersion = GetSoulstormVersion(location);
        TryLoadGarnotecGameSettings();
    }

    public string Location { get; }
    public SoulstormVersion GameVersion { get; }

    private Task<bool?> _isLaaPatched;
    private Task<bool?> _isCoreCountLimiterPatched;

    /// <summary>
    /// Each instance starts with the shared vanilla entry under the key "dxp2".
    /// </summary>
    public Dictionary<string, ModFileModel> Mods { get; } = new Dictionary<string, ModFileModel>()
    {
        { "dxp2", ModFileModel.VanillaSoulstorm }
    };

    public GarnotecGameSettings GameSettings { get; private set; }

    /// <summary>
    /// ??= keeps the first task, so later reads return the cached result. Both checks use
    /// GetActualExePath(false): on a 1.3 install that is Config.Patch12Exe, not the folder's
    /// executable.
    /// </summary>
    public Task<bool?> IsLaaPatched => _isLaaPatched ??= Task.Run(() =>
    {
        var exePath = GetActualExePath(useSteam: false);
        return LaaPatcher.IsLargeAddressAware(exePath);
    });

    public Task<bool?> IsCoreCountLimiterPatched => _isCoreCountLimiterPatched ??= Task.Run(() =>
    {
        var exePath = GetActualExePath(useSteam: false);
        return CoreCountLimitPatcher.CoreCountLimited(exePath);
    });

    /// <summary>
    /// True only when version detection returned 1.3.
    /// </summary>
    public bool IsSteam => GameVersion is SoulstormVersion._1_3;

    public bool Is12 => GameVersion is SoulstormVersion._1_2;

    /// <summary>
    /// Replaces the cached checks so the next read inspects the executable again (the same one the
    /// lazy getters read).
    /// </summary>
    public void RefreshPatchesState()
    {
        _isLaaPatched = Task.Run(() => LaaPatcher.IsLargeAddressAware(GetActualExePath(useSteam: false)));
        _isCoreCountLimiterPatched = Task.Run(() => CoreCountLimitPatcher.CoreCountLimited(GetActualExePath(useSteam: false)));
    }

    public void TryLoadGarnotecGameSettings()
    {
        try
        {
            if (File.Exists(GarnotecSettingsPath))
            {
                GameSettings = JsonSerializer.Deserialize(File.ReadAllText(GarnotecSettingsPath), GarnotecGameSettingsJsonContext.Default.GarnotecGameSettings);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Garnotec settings for {Location} can't be loaded", Location);
        }

        // load default
        if (GameSettings is null)
        {
            // Reached when the file is absent, unreadable or holds JSON null. The defaults are
            // then written so the file exists next time.
            GameSettings = new GarnotecGameSettings();
            TrySaveGarnotecGameSettings();
        }
    }

    public void TrySaveGarnotecGameSettings()
    {
        try
        {
            var jsonTypeInfo = GarnotecGameSettingsJsonContext.Default.GarnotecGameSettings;
            var json = JsonSerializer.Serialize(GameSettings, jsonTypeInfo);
            // A failed save is only logged, so the in-memory settings can then differ from the
            // file.
            File.WriteAllText(GarnotecSettingsPath, json);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Garnotec settings for {Location} can't be saved", Location);
        }
    }

    public string GetActualExePath(bool useSteam)
    {
        // Example: a 1.3 install asked with useSteam false gets Config.Patch12Exe; every other
        // case gets the folder's Soulstorm.exe.
        if (useSteam || !IsSteam)
        {
            return ExePath;
        }

        return Config.Patch12Exe;
    }

    // Methods
    public static SoulstormVersion GetSoulstormVersion(string path)
    {
        // Base64 SHA-256 digests of executables that are classed directly as 1.2.
        Span<string> knownHashes = new string[] { "4FSAt/DCAPs+umm0ovQsS7fTDPqf1lAR8TaEs0Aa1TA=", "nY9XJR28EBmLu43jN99C5820tbd+O9jB8HdrSu50Gy0=", "qqCHrTgu3EOwqOpr/qMowG3JQYSvq2lj5jJDJnsQvfE=", "ZH5mWUfIV45tN4vYdozR3wjrBFM4lRSPV1qbXbgZkzc=" };

        try
        {
            var exePath = Path.Combine(path, "Soulstorm.exe");
            var exeData = File.ReadAllBytes(exePath);

            // The digest is Base64-encoded so it can be compared as text against the list above.
            var exeHash = Convert.ToBase64String(SHA256.HashData(exeData));

            if (knownHashes.Contains(exeHash))
            {
                return SoulstormVersion._1_2;
            }

            // determining spatial version by checking whenever the game is linked with steam overlay or not
            var peReader = new PeReader(new MemoryStream(exeData), false);
            var readPe = peReader.ReadPe();
            var importedModules = readPe.ImportedModules;

            // The import name matches ignoring case, and a match means the 1.3 build.
            if (importedModules.Contains("steam_api.dll", StringComparer.InvariantCultureIgnoreCase))
            {
                return SoulstormVersion._1_3;
            }

            return SoulstormVersion._1_2;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while determining game version");

            // Any failure, such as a missing exe or an unreadable PE, falls back to 1.2.
            return SoulstormVersion._1_2;
        }
    }

    /// <summary>
    /// Hashing ignores case, matching Equals, so equal folders hash alike.
    /// </summary>
    public override int GetHashCode() => Location.GetHashCode(StringComparison.InvariantCultureIgnoreCase);

    public bool Equals(SoulstormDirModel other)
    {
        // A null other yields false, because the Location comparison with null fails.
        return Location.Equals(other?.Location, StringComparison.InvariantCultureIgnoreCase);
    }

    public override bool Equals(object obj)
    {
        return obj is SoulstormDirModel other && Equals(other);
    }
}
