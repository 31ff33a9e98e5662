/*
 * Runs one background task in a loop on a long-running thread until it is cancelled, and pauses
 * while its condition reports inactive. The condition's ActiveStatusChanged event sets IsActive,
 * while NoCondition skips the subscription and starts active. RunForever starts the loop only
 * once. Cancel cancels the token and clears InternalTask, so RunForever can start the loop again.
 */
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.ClientCore.Util;
using Serilog;
using System.Threading.Tasks;

namespace GarnoTec.Client.UI.Services.Tasks
{
    public sealed class BackgroundTaskRunner<TBackgroundTask, TTaskCondition>
        where TBackgroundTask : IBackgroundTask
        where TTaskCondition : ITaskCondition
    {
        private readonly TBackgroundTask _task;
        private readonly CancellationTokenManager _tokenManager = new();

        public Task? InternalTask { get; private set; }
        public bool IsActive { get; private set; }

        public BackgroundTaskRunner(TBackgroundTask task, TTaskCondition condition)
        {
            _task = task;
            if (condition is NoCondition)
            {
                IsActive = true;
            }
            else
            {
                // The runner stays inactive until the condition first raises the event.
                condition.ActiveStatusChanged += isActive => IsActive = isActive;
            }
        }

        public void Cancel()
        {
            _tokenManager.CancelAndDispose();
            InternalTask = null;
        }

        public void RunForever(int taskDelay, int errorDelay)
        {
            if (InternalTask != null)
                return;
            InternalTask = InternalRunForever(_tokenManager.Reset(), taskDelay, errorDelay);
        }

        private Task InternalRunForever(CancellationToken token, int taskDelay, int errorDelay)
        {
            return Task.Factory.StartNew<Task>(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // While inactive, the loop checks again every 500 ms instead of running the
                    // task.
                    if (!IsActive)
                    {
                        await Task.Delay(500);
                        continue;
                    }
                    try
                    {
                        await _task.Run(token);
                        await Task.Delay(taskDelay, token);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error in background task");
                        await Task.Delay(errorDelay);
                    }
                }
            },
            TaskCreationOptions.LongRunning |
            TaskCreationOptions.DenyChildAttach);
        }
    }
}
