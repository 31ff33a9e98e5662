/*
 * Writes the race recorded in stats data into each player's race text on the game's loading
 * screen. LoadingScreenAppeared stamps the time. TestStatsLuaFileClosed acts only within ten
 * seconds of that stamp: it walks the widget tree breadth-first for parents holding both a
 * player-name and a player-race child. Each name is then matched against the stats players, and a
 * prettified race is written straight into the race widget's text memory. That time stamp is the
 * only state shared between the two public calls, so the loading-screen call must come first.
 */
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.HookedObjects;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.Services;
using GarnoTec.HookContent.Models;
using Serilog;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.Services;

public class RandomRaceDisplayerService
{
    [DllImport("kernel32.dll")]
    private static extern int VirtualQuery(nuint lpAddress, ref MEMORY_BASIC_INFORMATION lpBuffer, int dwLength);

    private static readonly PointerPathModel s_randomRacePointerPath = new()
    {
        ModuleName = "UserInterface.dll",
        Path = new[] { 0x00196548, 0x98, 0x08, 0x48, 0xA0, 0x01A0, 0x0C, 0x54, 0x28, 0xCC, 0x68, 0x00, 0x00 }
    };

    /// <summary>
    /// Window after the last loading screen in which a closed stats file is still handled; later
    /// closures return at once.
    /// </summary>
    private static readonly TimeSpan s_loadingRacesDelay = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Zero until LoadingScreenAppeared runs, so before that the check passes only in the timer's
    /// first ten seconds.
    /// </summary>
    private TimeSpan _lastLoadingTextDisplay;
    
    public void LoadingScreenAppeared()
    {
        _lastLoadingTextDisplay = EntryPoint.Timer.Elapsed;
    }

    public void TestStatsLuaFileClosed(TestStatsLuaData testStatsLuaData)
    {
        var start = EntryPoint.Timer.Elapsed;
        if (EntryPoint.Timer.Elapsed - _lastLoadingTextDisplay > s_loadingRacesDelay)
            return;

        Queue<Widget> widgetQueue = new();
        widgetQueue.Enqueue(Widget.RootWidget);

        HashSet<(Widget NameWidget, Widget RaceWidget)> playerWidgets = new();
        // Every widget's children are queued, and each widget is tested as a parent. Only the
        // first child of each name prefix is taken, and a race child whose text is null or empty
        // rejects the pair.
        while (widgetQueue.TryDequeue(out var widget))
        {
            foreach (var child in widget.Children)
                widgetQueue.Enqueue(child);

            var children = widget.Children.ToArray();
            var playerNameWidget = children.FirstOrDefault(x => x.Name.StartsWith("txtPlayerName"));
            var playerRaceWidget = children.FirstOrDefault(x => x.Name.StartsWith("txtPlayerRace"));
            if (playerNameWidget != default(Widget) && playerRaceWidget != default(Widget) &&
                playerRaceWidget.Text?.Length > 0)
            {
                playerWidgets.Add((playerNameWidget, playerRaceWidget));
            }
        }

        CorrelatePlayersAndOverrideRandomRaces(testStatsLuaData, playerWidgets);
        Log.Information($"TestStatsLuaFileClosed handling took {(EntryPoint.Timer.Elapsed - start).TotalMilliseconds}ms");
    }

    /// <summary>
    /// Drops a trailing "_race", turns underscores into spaces, uppercases the first letter of each
    /// word and pads to at least 15 characters. For example, "space_marine_race" gives "Space
    /// Marine" plus three spaces.
    /// </summary>
    private string BeautifyRace(string race)
    {
        var trimmedLength = race.Length;
        if (race.EndsWith("_race"))
            trimmedLength -= "_race".Length;

        var upper = true;
        var remappedNameBuilder = new StringBuilder(Math.Max(15, trimmedLength));
        for (var i = 0; i < trimmedLength; i++)
        {
            var fromChar = race[i];
            if (upper)
            {
                fromChar = char.ToUpper(fromChar);
                upper = false;               
            }
            if (fromChar == '_')
            {
                fromChar = ' ';
                upper = true;
            }
            
            remappedNameBuilder.Append(fromChar);
        }
        while (remappedNameBuilder.Length < 15)
            remappedNameBuilder.Append(' ');

        return remappedNameBuilder.ToString();
    }
    private void CorrelatePlayersAndOverrideRandomRaces(TestStatsLuaData testStatsLuaData, HashSet<(Widget NameWidget, Widget RaceWidget)> playerWidgets)
    {
        foreach (var playerWidgetTuple in playerWidgets)
        {
            var nameWidget = playerWidgetTuple.NameWidget;
            var nick = nameWidget.Text;
            var foundPlayers = testStatsLuaData.Players.Where(x => x.Nick == nick).ToArray();

            // A nick may appear several times in the stats. The race is written only when all its
            // entries share one race, so zero matches or mixed races leave the widget unchanged.
            var raceVariations = foundPlayers.DistinctBy(x => x.Race).Count();
            if (raceVariations == 1)
            {
                OverrideRandomRace(playerWidgetTuple.RaceWidget, foundPlayers[0].Race);
            }
        }
    }

    /// <summary>
    /// Only text ending in fifteen spaces is overwritten, and the new text is cut to the old
    /// length. The characters are copied in place at TextPtr, so the widget's buffer is never
    /// written past its current text.
    /// </summary>
    unsafe void OverrideRandomRace(Widget widget, string race)
    {
        
        var widgetText = widget.Text;
        if (widgetText is null || !widgetText.EndsWith("               "))
            return;

        var richerText = BeautifyRace(race);
        if (richerText.Length > widgetText.Length)
        {
            richerText = richerText.Substring(0, widgetText.Length);
        }

        var ptr = widget.TextPtr;
        Marshal.Copy(richerText.ToArray(), 0, (IntPtr)ptr, richerText.Length);
    }

    /// <summary>
    /// From the module base, each offset but the last is added and the 32-bit value there becomes
    /// the next address. The last offset is only added. With path [a, b, c], the result is
    /// *(*(base+a)+b)+c. Returns null when no loaded module matches the name, ignoring case.
    /// </summary>
    private unsafe nuint? TryWalkPointerPath(PointerPathModel pointerPath)
    {
        var module = Process.GetCurrentProcess().Modules
            .Cast<ProcessModule>()
            .FirstOrDefault(x => x.ModuleName.Equals(pointerPath.ModuleName, StringComparison.InvariantCultureIgnoreCase));

        if (module is null)
            return null;

        var address = (nuint)(uint)module.BaseAddress.ToInt32();
        for (int i = 0; i < pointerPath.Path.Length - 1; i++)
        {
            var diff = pointerPath.Path[i];
            address += (nuint)diff;
            address = *(uint*)address.ToPointer();
        }
        address += (nuint)pointerPath.Path[pointerPath.Path.Length - 1];
        var val = *(uint*)address.ToPointer();
        return address;
    }

    private string GzipAndBase64(byte[] data)
    {
        var destMemStream = new MemoryStream();
        using var gzipStream = new GZipStream(destMemStream, CompressionMode.Compress);

        // Using the above stream, stream-copy the resulting data into the destination stream
        gzipStream.Write(data);
        // Disposing the gzip stream here flushes the compressed tail before the memory stream is
        // read. Without this, the base64 would encode incomplete gzip data.
        gzipStream.Dispose();

        // Convert the stream data into a base64 string for easy textual transmission
        return Convert.ToBase64String(destMemStream.ToArray());
    }
}
