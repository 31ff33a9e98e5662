using Communication;
using Communication.VlanApi;
using Serilog;

namespace GarnoTec.Api.VLANServer;

/// <summary>
/// Keeps this client known to the VLAN server: sends a keep-alive every KeepAliveDelay and takes
/// the virtual IP from the answer. Only an answer to one of its own keep-alives counts.
/// </summary>
public class UdpConnectionServiceWorker
{
    private readonly UdpConnectionServiceWorkerSettings _settings;
    private readonly IVlanServerUDPConnection _connection;
    private readonly VlanServerConnectionStatus _status;
    private readonly ITimeStampProvider _timeStampProvider;
    private readonly Func<HWID> _hwid;
    private int _identification;

    public UdpConnectionServiceWorker(UdpConnectionServiceWorkerSettings settings, IVlanServerUDPConnection connection,
        VlanServerConnectionStatus status, ITimeStampProvider timeStampProvider, Func<HWID> hwid)
    {
        _settings = settings;
        _connection = connection;
        _status = status;
        _timeStampProvider = timeStampProvider;
        _hwid = hwid;
    }

    /// <summary>
    /// Time stamp (ITimeStampProvider) of the last keep-alive answer; zero until the first one.
    /// </summary>
    public TimeSpan LastReceived { get; private set; }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _ = Task.Run(() => ReceiveLoop(cancellationToken));
        return KeepAliveLoop(cancellationToken);
    }

    private async Task KeepAliveLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await _connection.SendAsync(new UdpPacketToServerKeepAlive { Identification = Interlocked.Increment(ref _identification), Hwid = _hwid() });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while sending keep-alive to the VLAN server");
            }
            await Task.Delay(_settings.KeepAliveDelay, cancellationToken);
        }
    }

    private async Task ReceiveLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                if (await _connection.ReceiveAsync(cancellationToken) is UdpPacketFromServerKeepAlive keepAlive
                    && keepAlive.Identification > 0 && keepAlive.Identification <= _identification)
                {
                    _status.VirtualIp = keepAlive.Ip;
                    _status.AccountId = keepAlive.AccountId;
                    LastReceived = _timeStampProvider.TimeStamp;
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while receiving from the VLAN server");
                // A refused port makes every receive fail at once until the next keep-alive.
                await Task.Delay(1000, cancellationToken);
            }
        }
    }
}
