/*
 * Output sink that collects added values in a thread-safe bag and records when adding has been
 * completed.
 */
using System.Collections.Concurrent;

namespace GarnoTec.ClientCore.Mods;

internal class DummyOutput<T> : IOutput<T>
{
    public ConcurrentBag<T> values = new ConcurrentBag<T>();

    public bool Done { get; private set; }

    public void Add(T value)
    {
        values.Add(value);
    }

    public void CompleteAdding()
    {
        Done = true;
    }
}
