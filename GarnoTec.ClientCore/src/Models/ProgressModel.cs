/*
 * A mutable snapshot of an operation's progress; by default the maximum is 1 and the current value
 * is 0. ProgressIncrease lets a passed snapshot carry a step, which ProgressListenerModel adds to
 * the current progress.
 */
namespace GarnoTec.ClientCore.Models;

public sealed class ProgressModel
{
    public ProgressModel(
        string operation = null,
        string extraInfo = null,
        string speed = null,
        float maxProgress = 1,
        float currentProgress = 0,
        float progressIncrease = 0)
    {
        Operation = operation;
        ExtraInfo = extraInfo;
        Speed = speed;
        MaxProgress = maxProgress;
        CurrentProgress = currentProgress;
        ProgressIncrease = progressIncrease;
    }

    public string Operation { get; set; }
    public string ExtraInfo { get; set; }
    public string Speed { get; set; }
    public float MaxProgress { get; set; }
    public float CurrentProgress { get; set; }
    public float ProgressIncrease { get; set; }
}
