/*
 * Gives the time since EntryPoint.Timer started as the shared time stamp.
 */
using GarnoTec.Api.VLANServer;

namespace GarnoTec.HookContent.Services;

internal class TimeStampProvider : ITimeStampProvider
{
    public TimeSpan TimeStamp => EntryPoint.Timer.Elapsed;
}
