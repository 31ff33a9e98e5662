/*
 * An always-active task condition; BackgroundTaskRunner recognizes it and does not subscribe to
 * its event.
 */
namespace GarnoTec.Client.UI.Services.Tasks.TaskConditions;

public sealed class NoCondition : ITaskCondition
{
    public event Action<bool>? ActiveStatusChanged;
}
