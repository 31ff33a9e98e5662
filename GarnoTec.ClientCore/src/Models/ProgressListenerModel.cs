/*
 * Keeps one mutable ProgressModel and publishes it through a channel, so a reader can iterate
 * Listen until TryComplete is called. Each Report merges its arguments into the shared model and
 * then offers that model to the channel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Channels;

namespace GarnoTec.ClientCore.Models;

public sealed class ProgressListenerModel : IProgress<ProgressModel>
{
    /// <summary>
    /// Capacity one with the default Wait mode means TryWrite returns false while an item is
    /// unread, so such updates are dropped. Because the same object is always written, the reader
    /// still sees the newest fields.
    /// </summary>
    private Channel<ProgressModel> _channel = Channel.CreateBounded<ProgressModel>(capacity: 1);
    public readonly ProgressModel ProgressModel = new ProgressModel();

    public IAsyncEnumerable<ProgressModel> Listen() => _channel.Reader.ReadAllAsync();

    /// <summary>
    /// maxProgress is not nullable here, so Setup() with no arguments sets MaxProgress to 0.
    /// </summary>
    public void Setup(string operation = null, float maxProgress = 0)
    {
        Report(operation: operation, maxProgress: maxProgress);
    }

    public void Report(ProgressModel value)
    {
        // The float fields of value are never null, so they always overwrite the current numbers.
        // Only null strings keep earlier values.
        Report(operation: value.Operation, extraInfo: value.ExtraInfo, speed: value.Speed, maxProgress: value.MaxProgress, currentProgress: value.CurrentProgress, progressIncrease: value.ProgressIncrease);
    }

    public void Report(string operation = null, string extraInfo = null, string speed = null, float? maxProgress = null, float? currentProgress = null, float? progressIncrease = null)
    {
        ProgressModel.Operation = operation ?? ProgressModel.Operation;
        // ExtraInfo falls back to an empty string and never stays null.
        ProgressModel.ExtraInfo = extraInfo ?? ProgressModel.ExtraInfo ?? "";
        ProgressModel.Speed = speed ?? ProgressModel.Speed;
        ProgressModel.MaxProgress = maxProgress ?? ProgressModel.MaxProgress;
        ProgressModel.CurrentProgress = currentProgress ?? ProgressModel.CurrentProgress;

        if (progressIncrease is not null)
        {
            // The increment applies after any absolute value: currentProgress 5 with
            // progressIncrease 2 gives 7.
            ProgressModel.CurrentProgress += progressIncrease.Value;
        }

        _channel.Writer.TryWrite(ProgressModel);
    }

    public void TryComplete()
    {
        _channel.Writer.TryComplete();
    }
}
