namespace GarnoTec.Client.UI.Services.Tasks.TaskConditions;

/// <summary>
/// Tells a BackgroundTaskRunner when its task may run.
/// </summary>
public interface ITaskCondition
{
    event Action<bool> ActiveStatusChanged;
}
