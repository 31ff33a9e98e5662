/*
 * Runs async work on the thread pool alongside a ProgressListenerModel. When the work ends,
 * whether it succeeds or throws, the listener's channel is completed so that readers of Listen
 * stop. The three Run overloads differ in how the work reaches the listener: assigned to a
 * reporter, passed as an argument, or passed with a cancellation token. TryAwait turns any failure
 * into a logged false result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarnoTec.ClientCore.Interfaces;
using Serilog;

namespace GarnoTec.ClientCore.Models;

public sealed class ProgressTask
{
    public readonly ProgressListenerModel ProgressListener = new();
    public Task InternalTask { get; private set; }
    public Action CancelAction { get; private set; }

    /// <summary>
    /// Throws on null and returns the same instance so the call can be chained after Run.
    /// </summary>
    public ProgressTask SetCancellationAction(Action cancelAction)
    {
        ArgumentNullException.ThrowIfNull(cancelAction);

        CancelAction = cancelAction;
        return this;
    }

    public static ProgressTask Run(IProgressReporter progressReporter, Func<Task> task)
    {
        var progressTask = new ProgressTask();

        // The reporter gets the listener before Task.Run, because the work may start at once and
        // report immediately.
        progressReporter.ProgressListener = progressTask.ProgressListener;

        progressTask.InternalTask = Task.Run(async () =>
        {
            try
            {
                await task();
            }
            finally
            {
                // Completing in finally ends the reader's loop even when the work throws.
                progressTask.ProgressListener.TryComplete();
            }
        });

        return progressTask;
    }

    public static ProgressTask Run(Func<ProgressListenerModel, Task> task)
    {
        var progressTask = new ProgressTask();

        progressTask.InternalTask = Task.Run(async () =>
        {
            try
            {
                // The work reports through the listener it is given; no reporter is involved.
                await task(progressTask.ProgressListener);
            }
            finally
            {
                progressTask.ProgressListener.TryComplete();
            }
        });

        return progressTask;
    }

    public static ProgressTask Run(Func<ProgressListenerModel, CancellationToken, Task> task, CancellationToken token)
    {
        var progressTask = new ProgressTask();

        progressTask.InternalTask = Task.Run(async () =>
        {
            try
            {
                await task(progressTask.ProgressListener, token);
            }
            finally
            {
                progressTask.ProgressListener.TryComplete();
            }
            // Not given the token: a task cancelled before it started would never complete its
            // listener, and its progress card would stay. The task itself checks the token.
        });

        return progressTask;
    }

    /// <summary>
    /// Awaiting rethrows the task's exception, so a faulted or cancelled task returns false instead
    /// of throwing.
    /// </summary>
    public async Task<bool> TryAwait()
    {
        try
        {
            await InternalTask;
            return true;
        }
        catch (Exception ex)
        {
            // The log names the operation last reported, which shows how far the work got.
            Log.Error(ex, "Progress task error: {ProgressListener}", ProgressListener.ProgressModel.Operation);
            return false;
        }
    }
}
