/*
 * Binds the Soulstorm settings toggles to the shared Options object and applies each change
 * immediately. Every setter stores the new value in Options first and then tells the affected
 * component. The hook service re-reads settings for random race display and MMR display. The sound
 * notifier and the game expander are switched on or off against the console reader. The fog
 * setting is pushed into a running Soulstorm process. Getters read straight from Options, so the
 * only state held here is the two service references.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;
using GarnoTec.ClientCore.Services;

namespace GarnoTec.Client.UI.Views.Pages.Settings.Components;

public sealed class SettingsDowSsComponentViewModel : ComponentViewModelBase
{
    private readonly HookService _hookService;
    /// <summary>
    /// Process lookups go through the shared cached singleton rather than querying the system
    /// directly.
    /// </summary>
    private readonly ProcessQueryCacheService _processQueryCacheService =
        ProcessQueryCacheService.Instance;

    public SettingsDowSsComponentViewModel(HookService hookService)
    {
        _hookService = hookService;
    }

    public bool DisableFog
    {
        get => Options.DisableFog;
        set
        {
            Options.DisableFog = value;
            TrySetFogStatusForSoulstormProcesses(value);
        }
    }

    public bool RevealRandomRaces
    {
        get => Options.DisplayRandomRaceInGame;
        set
        {
            Options.DisplayRandomRaceInGame = value;

            // Options is written before this call so the hook service picks up the new value.
            _hookService.TryUpdateSettings();
        }
    }

    public bool TurnOnLobbySound
    {
        get => Options.LobbySoundAlert;

        set
        {
            Options.LobbySoundAlert = value;

            // The on/off state comes from IsSoundEnabled rather than from value directly.
            SoulstormSoundNotificationsService.Instance.ChangeState(SoulstormConsoleReaderService.Instance,
                SoulstormSoundNotificationsService.IsSoundEnabled());
        }
    }

    public bool ShowMmr
    {
        get => Options.ShowMmrInGame;
        set
        {
            Options.ShowMmrInGame = value;

            _hookService.TryUpdateSettings();
        }
    }

    public bool ExpandGameOnLoad
    {
        get => Options.ExpandGameOnLoad;
        set
        {
            Options.ExpandGameOnLoad = value;

            // Listens while either of the two is on (as Options.Load subscribes it).
            SoulstormGameExpander.Instance.ChangeState(SoulstormConsoleReaderService.Instance, SoulstormGameExpander.IsAnyExpandSettingEnabled());
        }
    }

    public bool ExpandGameOnStart
    {
        get => Options.ExpandGameOnStart;
        set
        {
            Options.ExpandGameOnStart = value;

            // Listens while either of the two is on (as Options.Load subscribes it).
            SoulstormGameExpander.Instance.ChangeState(SoulstormConsoleReaderService.Instance, SoulstormGameExpander.IsAnyExpandSettingEnabled());
        }
    }

    private void TrySetFogStatusForSoulstormProcesses(bool disableFog)
    {
        try
        {
            // Only the first matching process is changed. If none is running, nothing happens, and
            // any exception is swallowed so toggling never fails.
            var currentSoulstormProcesses = _processQueryCacheService.GetProcesses("Soulstorm");

            var firstProcess = currentSoulstormProcesses.FirstOrDefault();

            if (firstProcess != null)
                SoulstormFogRemover.SetFogStatus(firstProcess, disableFog);
        }
        catch
        {
        }
    }
}
