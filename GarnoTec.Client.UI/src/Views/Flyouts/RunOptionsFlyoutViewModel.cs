/*
 * Each property reads through to Options.CurrentDir on every get, so the view shows the current
 * folder's values. With no current folder, getters read a fresh default options object and setters
 * are ignored. Setters change the stored options in place and then save the folder's settings
 * through Set.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.Client.UI.Views.Flyouts;

/// <summary>
/// The Play button's options: the current game folder's run options, saved with its settings on
/// every change.
/// </summary>
public sealed class RunOptionsFlyoutViewModel : ViewModelBase
{
    public RunOptionsFlyoutViewModel()
    {
        // An empty property name raises a change for every property, so all bindings reread after
        // the folder changes. The weak registration does not keep this instance alive.
        WeakReferenceMessenger.Default.Register<PathChangedMessage>(this, (_, _) => OnPropertyChanged(string.Empty));
    }

    /// <summary>
    /// The fallback object is created anew on each read and never stored.
    /// </summary>
    private static SoulstormRunOptions RunOptions => Options.CurrentDir?.GameSettings.SsRunOptions ?? new();

    private static void Set(Action<SoulstormRunOptions> change)
    {
        if (Options.CurrentDir is not { } dir) return;
        change(dir.GameSettings.SsRunOptions);
        dir.TrySaveGarnotecGameSettings();
    }

    public bool Dev { get => RunOptions.Dev; set => Set(o => o.Dev = value); }
    public bool Debug { get => RunOptions.DebugWindow; set => Set(o => o.DebugWindow = value); }
    public bool NoAI { get => RunOptions.NoAi; set => Set(o => o.NoAi = value); }
    public bool Window { get => RunOptions.Window; set => Set(o => o.Window = value); }
    public bool MoviesOff { get => RunOptions.NoMovies; set => Set(o => o.NoMovies = value); }
    public bool ForceActive { get => RunOptions.ForceActive; set => Set(o => o.ForceActive = value); }
    public bool ForceHighpoly { get => RunOptions.ForceHighpoly; set => Set(o => o.ForceHighpoly = value); }
    public bool NoPrecacheModels { get => RunOptions.NoPrecacheModels; set => Set(o => o.NoPrecacheModels = value); }
    public string ExtraOptions { get => RunOptions.ExtraOptionsText; set => Set(o => o.ExtraOptionsText = value); }
    public bool? PatchLargeAddressAware { get => RunOptions.LaaPatch; set => Set(o => o.LaaPatch = value); }
    public bool? PatchCoreCountLimiter { get => RunOptions.CoreCountLimiterPatch; set => Set(o => o.CoreCountLimiterPatch = value); }

    public void KillSoulstorms()
    {
        // Kills every process named Soulstorm, whichever folder it was started from.
        foreach (var process in Process.GetProcessesByName("Soulstorm"))
            process.Kill();
    }
}
