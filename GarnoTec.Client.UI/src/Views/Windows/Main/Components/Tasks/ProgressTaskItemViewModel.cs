/*
 * Mirrors a ProgressTask for the UI. StartAndListen reads its progress updates on a thread-pool
 * task and posts each one to the Avalonia UI thread to set the observable properties. It then
 * calls onCompleted. Cancel invokes the task's cancel action.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.ClientCore.Models;
using Avalonia.Threading;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components.Tasks;

public sealed partial class ProgressTaskItemViewModel : ViewModelBase
{
    private ProgressTask _progressTask;

    [ObservableProperty]
    private string _operation;

    [ObservableProperty]
    private string _extraInfo;

    [ObservableProperty]
    private string _speed;

    /// <summary>
    /// Stays 1 until the first update sets it, so the maximum is nonzero before any progress
    /// arrives.
    /// </summary>
    [ObservableProperty]
    private float _maxProgress = 1f;

    [ObservableProperty]
    private float _currentProgress;

    [ObservableProperty]
    private Action _cancelAction;

    public ProgressTaskItemViewModel(ProgressTask progressTask)
    {
        Attach(progressTask);
    }

    /// <summary>
    /// Can swap the task after construction; a later StartAndListen then listens to the new task.
    /// </summary>
    public void Attach(ProgressTask progressTask)
    {
        _progressTask = progressTask;
        CancelAction = progressTask.CancelAction;
    }

    public void StartAndListen(Action onCompleted)
    {
        Task.Run(async () =>
        {
            await foreach (var progress in _progressTask.ProgressListener.Listen())
            {
                HandleProgress(progress);
            }
            // Runs on the thread-pool thread, and may run before the last posted update has been
            // applied on the UI thread.
            onCompleted();
        });
    }

    private void HandleProgress(ProgressModel progress)
    {
        Dispatcher.UIThread.Post(() =>
        {
            Operation = progress.Operation;
            ExtraInfo = progress.ExtraInfo;
            MaxProgress = progress.MaxProgress;
            CurrentProgress = progress.CurrentProgress;
            Speed = progress.Speed;
        });
    }

    /// <summary>
    /// Does nothing when no cancel action is set.
    /// </summary>
    public void Cancel() => CancelAction?.Invoke();
}
