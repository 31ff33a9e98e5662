/*
 * Read-only view of a task: progress, current operation, name and completion.
 */
namespace Communication
{
    public interface IProgressTask
    {
        float Progress { get; }
        string Operation { get; }
        string Name { get; }
        bool Done { get; }
    }
}
