/*
 * Polls the server for chat messages, passing the time of the last one received, and broadcasts
 * any batch as a ChatMessagesMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.ClientCore;
using Communication;

namespace GarnoTec.Client.UI.Services.Tasks;

public sealed class ReceiveChatTask : IBackgroundTask
{
    private long _lastChatReceived;

    public async Task Run(CancellationToken token)
    {
        var messages = await Server.GetChatMessages(_lastChatReceived);
        if (messages.Length == 0)
        {
            return;
        }
        // The last message's Time becomes the next cursor; an empty batch leaves it unchanged.
        _lastChatReceived = messages[^1].Time;

        WeakReferenceMessenger.Default.Send(new ChatMessagesMessage(messages));
    }
}
