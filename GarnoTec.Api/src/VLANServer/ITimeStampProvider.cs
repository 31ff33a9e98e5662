/*
 * Supplies a time stamp as a TimeSpan through one read-only property.
 */
namespace GarnoTec.Api.VLANServer;

public interface ITimeStampProvider
{
    TimeSpan TimeStamp { get; }
}
