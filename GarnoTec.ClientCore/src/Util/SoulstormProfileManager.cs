/*
 * ChangeProfilesDir lists each subfolder that holds name.dat as a profile named by that file's
 * trimmed text. It then reads Local.ini beside the profiles folder to choose the current profile.
 * SetCurrentProfile writes a choice back by replacing the playerprofile line or appending one.
 * Both use one multiline, case-insensitive regex whose group captures the rest of the line.
 */
using System.Text.RegularExpressions;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Util;

/// <summary>
/// The game's player profiles: Profiles/&lt;dir&gt;/name.dat holds a profile's name, and the game's
/// Local.ini names the current one in its playerprofile line.
/// </summary>
public class SoulstormProfileManager
{
    private static readonly Regex s_playerProfileLine = new(@"^playerprofile=([^\r\n]*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);

    public List<SoulstormProfileModel> Profiles { get; private set; } = new();
    public SoulstormProfileModel CurrentProfile { get; private set; }

    public void ChangeProfilesDir(string profilesDir)
    {
        Profiles = Directory.GetDirectories(profilesDir)
            .Where(dir => File.Exists(Path.Combine(dir, "name.dat")))
            .Select(dir => new SoulstormProfileModel { Name = File.ReadAllText(Path.Combine(dir, "name.dat")).Trim(), DirPath = dir })
            .ToList();
        // Trimming the trailing separator first makes "Game/Profiles/" resolve to "Game/Local.ini"
        // rather than to a file inside Profiles.
        var localIni = Path.Combine(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(profilesDir))!, "Local.ini");
        var current = File.Exists(localIni) ? s_playerProfileLine.Match(File.ReadAllText(localIni)).Groups[1].Value.Trim() : "";
        // A missing ini, a missing line or no matching folder falls back to the first profile, and
        // an empty list gives null.
        CurrentProfile = Profiles.FirstOrDefault(p => p.DirName.Equals(current, StringComparison.OrdinalIgnoreCase)) ?? Profiles.FirstOrDefault();
    }

    public static void SetCurrentProfile(SoulstormDirModel soulstormDir, SoulstormProfileModel profile)
    {
        var line = $"playerprofile={profile.DirName}";
        var ini = File.Exists(soulstormDir.LocalIniPath) ? File.ReadAllText(soulstormDir.LocalIniPath) : "[global]\r\n";
        // Replace rewrites every matching line. This method does not update any manager's
        // CurrentProfile.
        ini = s_playerProfileLine.IsMatch(ini) ? s_playerProfileLine.Replace(ini, line) : ini + line + "\r\n";
        File.WriteAllText(soulstormDir.LocalIniPath, ini);
    }
}
