/*
 * Backs one toggleable patch entry by wrapping a PatchBase, showing its localized name, and
 * applying, removing or verifying it, with errors reported through
 * ProgressTasksComponentViewModel. IsEnabled is false while an operation runs so the view can
 * disable the control. IsApplied is read live from the patch, so change notifications for it are
 * raised by hand after each operation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.ViewModels.Components;
using GarnoTec.ClientCore.Patches;
using Serilog;

namespace GarnoTec.Client.UI.ViewModels.Items;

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
        // The patch's Identifier is used as the locale key for its display name.
        Name = localeManager[_patch.Identifier];
    }

    /// <summary>
    /// Not backed by an observable field, so it raises no notification by itself when the patch
    /// changes.
    /// </summary>
    public bool IsApplied => _patch.IsApplied;

    /// <summary>
    /// The whole toggle runs on the thread pool and has three outcomes: if the patch is not
    /// applied, it is applied; if it is applied and removable, it is removed; if it is applied but
    /// cannot be removed, an error is shown and the patch is applied again.
    /// </summary>
    public Task Toggle() => Task.Run(async () =>
    {
        IsEnabled = false;
        try
        {
            if (!IsApplied)
            {
                Log.Information("Patch: applying {Name}", Name);
                await _patch.Apply();
                return;
            }

            if (_patch.CanBeRemoved)
            {
                Log.Information("Patch: removing {Name}", Name);
                await _patch.Remove();
                return;
            }

            Log.Warning("Patch: cant remove. Reapplying...");
            _progressTasksService.AttachInfoTask(InfoTask.Error(_localeManager["Error.PatchCantBeRemoved"], _localeManager["Reapplying"], ShowMs: 5000));
            await _patch.Apply();
            OnPropertyChanged(nameof(IsApplied));
        }
        catch (Exception e)
        {
            Log.Error(e, "Patch: exception");
            // IsApplied is read after the failure. If the patch is still not applied, applying
            // failed and keys such as "Error.PatchApplyTitle" are used; otherwise the "Remove"
            // keys are used.
            var type = IsApplied ? "Remove" : "Apply";
            _progressTasksService.AttachInfoTask(InfoTask.Error(_localeManager["Error.Patch" + type + "Title"], _localeManager["Error.Patch" + type + "Text", Name], ShowMs: 5000));
        }
        finally
        {
            OnPropertyChanged(nameof(IsApplied));
            IsEnabled = true;
        }
    });

    /// <summary>
    /// Returns false and logs if Verify throws; the IsApplied notification is raised only on
    /// success.
    /// </summary>
    public async Task<bool> TryVerify()
    {
        IsEnabled = false;
        try
        {
            await _patch.Verify();
            OnPropertyChanged(nameof(IsApplied));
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
