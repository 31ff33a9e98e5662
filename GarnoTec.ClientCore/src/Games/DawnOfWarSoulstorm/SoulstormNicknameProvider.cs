/*
 * Finds the Soulstorm player's nickname from the name.dat of the most recently used profile. It
 * checks the running game's folder first, then the current game folder, then every known location.
 * For each folder it also checks the matching path under the Windows VirtualStore. The result is
 * cached in LatestPlayerName after the first non-null lookup.
 */
using GarnoTec.ClientCore.Services;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public class SoulstormNicknameProvider {
    private readonly ProcessQueryCacheService _processQueryCacheService = ProcessQueryCacheService.Instance;
    private readonly SoulstormProcessCacheStorageService _soulstormProcessCacheStorageService = SoulstormProcessCacheStorageService.Instance;

    private static readonly string s_virtualStore = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\VirtualStore";

    private string _latestPlayerName;
    public string LatestPlayerName {
        // A null result is not cached, so each read keeps scanning until a nickname is found.
        get => _latestPlayerName ??= GetLastKnownNickname();
        set => _latestPlayerName = value;
    }

    /// <summary>
    /// Returns the cached value without triggering a scan.
    /// </summary>
    public string PeekLatestPlayerName() => _latestPlayerName;


    /// <summary>
    /// Stops at the first source that yields a name: the running process, then Options.CurrentDir,
    /// then Options.SoulstormLocations in order.
    /// </summary>
    private string GetLastKnownNickname() {
        var result = LatestPlayerNameFromRunningSS();
        if (result == null && Options.CurrentDir != null)
            result = LatestPlayerNameFromGamePath(Options.CurrentDir.Location);
        if (result == null)
            foreach (var loc in Options.SoulstormLocations) {
                if (result != null) break;
                result = LatestPlayerNameFromGamePath(loc.Key);
            }

        return result;
    }

    private string LatestPlayerNameFromGamePath(string path) {
        // Substring(2) drops the drive letter and colon. For example, "C:\Games\SS" is also tried
        // as VirtualStore + "\Games\SS".
        return ScanFolderForNickname(path) ?? ScanFolderForNickname(s_virtualStore + path.Substring(2));
    }

    private string LatestPlayerNameFromRunningSS() {
        try {
            var processes = _processQueryCacheService.GetProcesses("Soulstorm", 3000);

            bool first = true;
            foreach (var p in processes) {
                string path;
                // Only the first process goes through the shared cache service, which also
                // refreshes its handles and addresses. Later ones read MainModule directly.
                if (first) {
                    first = false;
                    _soulstormProcessCacheStorageService.EnsureProcessCache(p);
                    path = _soulstormProcessCacheStorageService.MainModuleFileName;
                } else {
                    path = p.MainModule.FileName;
                }
                // Cuts the path at the last backslash to get the folder holding the executable.
                var place = path.LastIndexOf("\\");
                path = path.Substring(0, place);
                var nick = LatestPlayerNameFromGamePath(path);
                if (nick != null) return nick;
            }
        } catch (Exception ex) {
            Serilog.Log.Error(ex, "Error while getting latest player name from running ss");
        }
        return null;
    }


    /// <summary>
    /// Only profiles with both testStats.Lua and name.dat count. The newer of their two write times
    /// ranks the profile, the strictly newest wins, and name.dat is returned as raw text.
    /// </summary>
    private string ScanFolderForNickname(string path) {
        if (!Directory.Exists(Path.Combine(path, "Profiles"))) return null;

        string res = null;
        long maxDate = 0;
        foreach (string sub in Directory.GetDirectories(Path.Combine(path, "Profiles"))) {
            try {
                if (!File.Exists(Path.Combine(sub, "testStats.Lua")) || !File.Exists(Path.Combine(sub, "name.dat")))
                    continue;
                DateTime d1 = File.GetLastWriteTime(Path.Combine(sub, "testStats.Lua"));
                DateTime d2 = File.GetLastWriteTime(Path.Combine(sub, "name.dat"));
                var maxWriteTime = d1.Ticks > d2.Ticks ? d1 : d2;
                if (maxWriteTime.Ticks > maxDate) {
                    maxDate = maxWriteTime.Ticks;
                    res = File.ReadAllText(Path.Combine(sub, "name.dat"));
                }
            } catch (Exception ex) {
                Serilog.Log.Error(ex, "Error while getting nickname from soulstorm");
            }
        }

        return res;
    }

}
