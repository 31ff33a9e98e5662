/*
 * Holds a cached process list, the time it was queried and a lock object.
 */
using System.Diagnostics;

namespace GarnoTec.ClientCore.Models;

internal class ProcessNameCacheModel
{
    public Process[] ResultCache { get; set; }
    public long LastQueryTime { get; set; }

    public object Locker { get; set; }
}
