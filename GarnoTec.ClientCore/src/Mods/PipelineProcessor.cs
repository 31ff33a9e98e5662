/*
 * Base for a pipeline stage: inputs arrive through Add into a blocking queue, Run spreads
 * RunInternal over several workers, and on finish the stage closes its output so the next stage
 * can end.
 */
using Communication;
using System.Collections.Concurrent;

namespace GarnoTec.ClientCore.Mods;

internal abstract class PipelineProcessor<In, Out> : IProgressTask, IOutput<In>
{
  protected int curCount = 0;
  protected int totalCount = 0;
  protected BlockingCollection<In> inputData = new BlockingCollection<In>();
  protected IOutput<Out> output;
  protected List<Task> tasks = new List<Task>();

  protected PipelineProcessor()
  {

  }

  protected abstract void RunInternal();
  public string Operation { get; protected set; } = "";
  public string Name { get; protected set; } = "";
  /// <summary>
  /// Before any input is counted this is 0/0, which gives NaN.
  /// </summary>
  public float Progress => (float)curCount / totalCount;
  public bool Done { get; protected set; } = false;

  public Task Run(int threadsCount)
  {
    return Task.Factory.StartNew(() =>
    {
      try
      {
        // Blocks until every worker returns; FinishRunST then runs once.
        Parallel.For(0, threadsCount, (_) => RunInternal());
        FinishRunST();
      }
      catch (Exception ex)
      {
        Serilog.Log.Error(ex, "Error while processing pipeline");
        throw ex;
      }
      finally
      {
        Done = true;
        // Runs even after an error, so a downstream stage waiting on this output is not left
        // blocked.
        if (output != null) output.CompleteAdding();
      }

    }, TaskCreationOptions.LongRunning);
  }

  public virtual void Add(In value)
  {
    // Counted before queuing, so Progress never sees an item processed before it is counted.
    Interlocked.Increment(ref totalCount);
    inputData.Add(value);
  }

  public void CompleteAdding()
  {
    inputData.CompleteAdding();
  }

  protected virtual void FinishRunST()
  {

  }
}
