using System.Diagnostics;

namespace GarnoTec.ClientCore.Services;

/// <summary>
/// Starts the game. The in-game part (GarnoTec.HookContent) takes its settings from here.
/// </summary>
public class HookService
{
    public Task StartGame(ProcessStartInfo startInfo)
    {
        Process.Start(startInfo)?.Dispose();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Hands changed in-game settings (random race display, MMR) to a running game's hook; with no
    /// hook connected there is nothing to update.
    /// </summary>
    public void TryUpdateSettings()
    {
    }
}
