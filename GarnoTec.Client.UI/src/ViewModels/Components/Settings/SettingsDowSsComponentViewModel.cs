/*
 * Exposes the game-specific settings as bindable properties that read and write the shared
 * options. Some setters also apply the change at once: fog to a running game process, race and
 * rating display through the hook service, and game expansion through the expander. Other setters
 * only store the value.
 */
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Services;
using GarnoTec.Client.UI.ViewModels.Pages;
using System.Diagnostics;
using System.Linq;

namespace GarnoTec.Client.UI.ViewModels.Components.Settings;

public sealed partial class SettingsDowSsComponentViewModel : PageComponentViewModelBase<SettingsPageViewModel>
{
    private readonly HookService _hookService;
    /// <summary>
    /// Process lookups go through the shared cache instance rather than querying the system
    /// directly.
    /// </summary>
    private readonly ProcessQueryCacheService _processQueryCacheService = ProcessQueryCacheService.Instance;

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
            // The new fog setting is applied at once to a running game as well as saved for later.
            TrySetFogStatusForSoulstormProcesses(value);
        }
    }

    public bool RevealRandomRaces
    {
        get => Options.DisplayRandomRaceInGame;
        set
        {
            Options.DisplayRandomRaceInGame = value;
            // The hook service is asked to pick up the changed options right away.
            _hookService.TryUpdateSettings();
        }
    }

    public bool TurnOnLobbySound
    {
        get => Options.LobbySoundAlert;
        set => Options.LobbySoundAlert = value;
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
            // The load and start options both drive the same expander, so its state follows
            // whichever of the two was set last.
            SoulstormGameExpander.Instance.ChangeState(SoulstormConsoleReaderService.Instance, value);
        }
    }

    public bool ExpandGameOnStart
    {
        get => Options.ExpandGameOnStart;
        set
        {
            Options.ExpandGameOnStart = value;
            SoulstormGameExpander.Instance.ChangeState(SoulstormConsoleReaderService.Instance, value);
        }
    }

    public void OpenGameLocation()
    {
        // Opens the game directory in Explorer and assumes a directory is set.
        Process.Start("explorer.exe", Options.CurrentDir!.Location);
    }

    /// <summary>
    /// Only the first process found under that name is changed. Any exception from the lookup or
    /// the fog change is swallowed, so the setter never throws.
    /// </summary>
    private void TrySetFogStatusForSoulstormProcesses(bool disableFog)
    {
        try
        {
            var process = _processQueryCacheService.GetProcesses("Soulstorm").FirstOrDefault();
            if (process is not null)
            {
                SoulstormFogRemover.SetFogStatus(process, disableFog);
            }
        }
        catch
        {
        }
    }
}
