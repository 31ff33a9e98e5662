/*
 * Backs one transient notification by copying its title, message, priority, display time and click
 * action from an InfoTask. Start shows it at Opacity 1 for ShowMs milliseconds on the thread pool,
 * then hides it and calls back. End cuts the wait short by cancelling through the
 * CancellationTokenManager.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Enums;
using GarnoTec.ClientCore.Util;
using Serilog;

namespace GarnoTec.Client.UI.ViewModels.Items.Tasks;

public sealed partial class InfoTaskItemViewModel : ViewModelBase
{
    private readonly int _showDelayMs;
    [ObservableProperty] private LocalizedText _title;
    [ObservableProperty] private LocalizedText _message;
    [ObservableProperty] private InfoTaskPriority _priority;
    [ObservableProperty] private Action _clickAction;

    [ObservableProperty] private float _opacity;
    public string PriorityTag => Priority.ToString();

    private readonly CancellationTokenManager _tokenManager = new();
    public InfoTaskItemViewModel(InfoTask infoTask)
    {
        _title = infoTask.Title;
        _message = infoTask.Message;
        _priority = infoTask.Priority;
        _showDelayMs = infoTask.ShowMs;
        _clickAction = infoTask.OnClick;
    }

    /// <summary>
    /// The finally block runs whether the delay completes or End cancels it, so the item is hidden
    /// and onCompleted runs in both cases.
    /// </summary>
    public void Start(Action onCompleted) => Task.Run(async () =>
    {
        Opacity = 1;
        try
        {
            await Task.Delay(_showDelayMs, _tokenManager.Init());
        }
        finally
        {
            Opacity = 0;
            End();
            onCompleted();
        }
    });

    /// <summary>
    /// Without a click action, a click dismisses the notification by cancelling its display delay.
    /// </summary>
    public void Click()
    {
        (ClickAction ?? End).Invoke();
    }

    public void End() => _tokenManager.CancelAndDispose();
}
