/*
 * Backs one patch entry: it shows the patch's localized name and a switch whose IsApplied follows
 * the patch's own state. Toggle and TryVerify both lock the switch through IsEnabled, call the
 * patch, then copy its IsApplied back. Toggle reports failures as error info tasks, while
 * TryVerify only logs them and returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Patches;
using Serilog;

namespace GarnoTec.Client.UI.Views.Pages.Patches.PatchItem;

public partial class PatchItemViewModel : ViewModelBase
{
  private readonly ProgressTasksComponentViewModel _progressTasksService;
  private readonly LocaleManager _localeManager;

  private readonly PatchBase _patch;

  [ObservableProperty] private LocalizedText _name;

  [ObservableProperty] private bool _isEnabled = true;

  public PatchItemViewModel(PatchBase patch, ProgressTasksComponentViewModel progressTasksService, LocaleManager localeManager)
  {
    _progressTasksService = progressTasksService;
    _localeManager = localeManager;
    _patch = patch;
    // The name is looked up once, keyed by the patch's Identifier.
    Name = localeManager[_patch.Identifier];
  }

  /// <summary>
  /// What the switch shows: its click writes here (its command then runs Toggle), and the patch's
  /// state is set back after each check or toggle, so the switch follows it also when the state did
  /// not change (a patch that can't be removed).
  /// </summary>
  [ObservableProperty] private bool _isApplied;

  public Task Toggle()
  {
    // The whole toggle runs on the thread pool, so property changes are raised from a worker
    // thread.
    return Task.Run(async () =>
    {
      // The switch stays locked until the finally block, so it is unlocked again even when Apply
      // or Remove throws.
      IsEnabled = false;
      try
      {
        if (_patch.IsApplied == false)
        {
          Log.Information("Patch: applying {Name}", Name);
          await _patch.Apply();
        }
        else
        {
          if (_patch.CanBeRemoved)
          {
            Log.Information("Patch: removing {Name}", Name);
            await _patch.Remove();
          }
          else
          {
            Log.Debug($"Patch: cant remove. Reapplying...");
            _progressTasksService.AttachInfoTask(InfoTask.Error(_localeManager["Error.PatchCantBeRemoved"], _localeManager["Reapplying"]));
            await _patch.Apply();
            IsApplied = _patch.IsApplied;
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Patch: exception");


        // The key follows the state after the failure: a failed apply that left the patch
        // unapplied gives Error.PatchApplyTitle.
        var str = _patch.IsApplied ? "Remove" : "Apply";
        _progressTasksService.AttachInfoTask(InfoTask.Error(
          _localeManager[$"Error.Patch{str}Title"],
          _localeManager[$"Error.Patch{str}Text", Name]
        ));
      }
      finally
      {
        // The switch takes the patch's state after every attempt.
        IsApplied = _patch.IsApplied;
        IsEnabled = true;
      }
    });
  }

  /// <summary>
  /// Returns true only if Verify did not throw; on failure IsApplied keeps its previous value.
  /// </summary>
  public async Task<bool> TryVerify()
  {
    IsEnabled = false;
    try
    {
      await _patch.Verify();
      IsApplied = _patch.IsApplied;
      return true;
    }
    catch (Exception e)
    {
      Log.Error(e, "");
      return false;
    }
    finally
    {
      IsEnabled = true;
    }
  }
}
