/*
 * Exposes the elapsed time of a shared timer as the timestamp.
 */
using Communication;
using GarnoTec.Api.VLANServer;
using System;

namespace GarnoTec.ClientCore.Services;

public class TimeStampProvider : ITimeStampProvider
{
    public TimeSpan TimeStamp => TimerProvider.Timer.Elapsed;
}
