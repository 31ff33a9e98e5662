/*
 * Reports the server as online when the UDP worker has received something and its last receipt,
 * measured on the shared timer, is less than 42 seconds old. The result is broadcast as a
 * ServerStateMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages.ServerStateMessages;
using GarnoTec.Api.VLANServer;
using Communication;

namespace GarnoTec.Client.UI.Services.Tasks;

public sealed class CheckOnlineStateTask : IBackgroundTask
{
    private readonly UdpConnectionServiceWorker _udpConnectionServiceWorker;
    public CheckOnlineStateTask(UdpConnectionServiceWorker udpConnectionServiceWorker)
    {
        _udpConnectionServiceWorker = udpConnectionServiceWorker;
    }

    public async Task Run(CancellationToken token)
    {
        var lastReceivedValue = _udpConnectionServiceWorker.LastReceived;

        // A zero LastReceived means nothing has been received yet, so it counts as offline.
        var isOnline = lastReceivedValue != TimeSpan.Zero &&
                       (TimerProvider.Timer.Elapsed - lastReceivedValue).TotalSeconds < 42;

        WeakReferenceMessenger.Default.Send(new ServerStateMessage(isOnline));
    }
}
