using GarnoTec.Api.VLANServer;
using Microsoft.Extensions.Hosting;

namespace GarnoTec.HookContent.Services;

/// <summary>
/// The hook's connection to the VLAN server: runs the keep-alive worker while the hook runs and
/// tells whether the server has answered, so that game data goes out only once it can arrive.
/// </summary>
public class HookClientConnectionHostedService : IHostedService
{
    private readonly UdpConnectionServiceWorker _udpConnectionServiceWorker;
    private readonly CancellationTokenSource _stop = new();

    public HookClientConnectionHostedService(UdpConnectionServiceWorker udpConnectionServiceWorker)
    {
        _udpConnectionServiceWorker = udpConnectionServiceWorker;
    }

    public bool IsConnected => _udpConnectionServiceWorker.LastReceived != TimeSpan.Zero;

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _udpConnectionServiceWorker.StartAsync(_stop.Token);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _stop.Cancel();
        return Task.CompletedTask;
    }
}
