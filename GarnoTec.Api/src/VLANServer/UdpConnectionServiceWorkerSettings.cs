/*
 * Holds a settable keep-alive delay that defaults to Constants.KeepAliveToVlanServerSendDelay,
 * read as milliseconds.
 */
using Communication;

namespace GarnoTec.Api.VLANServer;

public class UdpConnectionServiceWorkerSettings
{
    public TimeSpan KeepAliveDelay { get; set; } = TimeSpan.FromMilliseconds(Constants.KeepAliveToVlanServerSendDelay);
}
