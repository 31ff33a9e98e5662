/*
 * Observes console reader events and restores the Soulstorm windows when a game starts loading or
 * has started, each case gated by its own option; with both options on, the windows are restored
 * at both events.
 */
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.WinApi;
using Serilog;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public class SoulstormGameExpander : ConsoleReader.ConsoleReaderObserver
{
    public static readonly SoulstormGameExpander Instance = new();

    public override void Update(ConsoleReader.ConsoleReaderEvent consoleReaderEvent)
    {
        if (Options.ExpandGameOnLoad && consoleReaderEvent == ConsoleReader.ConsoleReaderEvent.GameStartLoading)
        {
            Log.Verbose("Restoring game window");
            RestoreGameWindow();
        }

        if (Options.ExpandGameOnStart && consoleReaderEvent == ConsoleReader.ConsoleReaderEvent.GameStarted)
        {
            Log.Verbose("Restoring game window");
            RestoreGameWindow();
        }
    }
    
    public static bool IsAnyExpandSettingEnabled() => Options.ExpandGameOnLoad || Options.ExpandGameOnStart;

    private static void RestoreGameWindow()
    {
        // Every matching process is restored, not just the first, so several running instances all
        // come back.
        var processes = ProcessQueryCacheService.Instance.GetProcesses("Soulstorm", 15_000)
            .ToList();
        if (processes.Count <= 0) 
            return;

        foreach (var process in processes)
            Externs.ShowWindow(process.MainWindowHandle, WindowShowStyle.Restore);
    }
}
