/*
 * Switches fixed lines of the game's engine UCS locale file between their stock text and GarnoTec
 * text. Each line is matched by its numeric key at the start. The whole file is then rewritten in
 * UTF-16 without a trailing newline.
 */
using System.Text;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public static class SoulstormLocalePatcher {
    public static void PatchLocale(bool isPatch) {
        string? file = GameSearcher.GetEngineUcs(10000);
        if (file == null) {
            Serilog.Log.Warning("Could not find engineUcs file for game!");
            return;
        }

        bool isLocaleModified = false;
        var lines = File.ReadAllLines(file);
        for (int i = 0; i < lines.Length; i++) {
            // Takes the first patch whose key starts the line, in list order.
            var patch = s_patches.FirstOrDefault(x => lines[i].StartsWith(x.Key));
            if (patch != null) {
                if (isPatch) {
                    // A line is replaced only when it exactly equals the expected text, so lines
                    // already switched or edited by hand are left alone.
                    if (lines[i] == patch.OriginalText) {
                        lines[i] = patch.PatchedText;
                    }

                    // Set for any keyed line, changed or not, so the file is rewritten whenever
                    // one of the keys is present.
                    isLocaleModified = true;
                } else {
                    if (lines[i] == patch.PatchedText) {
                        lines[i] = patch.OriginalText;
                    }

                    isLocaleModified = true;
                }
            }
        }

        if (isLocaleModified) {
            WriteAllLinesPretty(file, lines, Encoding.Unicode);
        }
    }
    private static void WriteAllLinesPretty(string path, IReadOnlyList<string> lines, Encoding encoding) {
        if (path == null)
            throw new ArgumentNullException("path");
        if (lines == null)
            throw new ArgumentNullException("lines");
        // File.OpenWrite does not truncate, so SetLength(0) stops bytes of a longer old file from
        // staying at the end.
        using (FileStream stream = File.OpenWrite(path)) {
            stream.SetLength(0);
            using (StreamWriter streamWriter = new StreamWriter(stream, encoding)) {
                if (lines.Count > 0) {
                    for (int index = 0; index < lines.Count - 1; ++index)
                        streamWriter.WriteLine(lines[index]);
                    // The last line is written without a line break, so the file's ending stays
                    // the same as File.ReadAllLines saw it, apart from a trailing break.
                    streamWriter.Write(lines[lines.Count - 1]);
                }
            }
        }
    }
    private static readonly List<LocalePatch> s_patches = new() {
        new("10014", "RLink Login/Logout", "GarnoTec"),
        new("10003", "Log in or log out RLink.", "Play online using GarnoTec."),
        new("10012", "Steam", "IP: Host"),
        new("10001", "Steam connection state.", "Host a game by IP."),
        new("10011", "RLink", "IP: Join"),
        new("10000", "RLink connection state.", "Join to a player by IP.")
    };

}

internal class LocalePatch
{
    public LocalePatch(string key, string originalText, string patchedText) {
        Key = key;
        _originalText = originalText;
        _patchedText = patchedText;
    }
    public readonly string Key;
    private readonly string _originalText;
    private readonly string _patchedText;

    /// <summary>
    /// Key and text are joined with a tab, which matches the file's line format, for example
    /// "10012\tSteam".
    /// </summary>
    public string OriginalText => Key + "\t" + _originalText;
    public string PatchedText => Key + "\t" + _patchedText;
}
