using Avalonia;
using Avalonia.Collections;
using Avalonia.Threading;
using Communication;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.Client.UI.Utils;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.Client.UI.Views.Pages.Main.Components.ChatMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarnoTec.Client.UI.Views.Pages.Main.Components;

public partial class ChatComponentViewModel : PageComponentViewModelBase<MainPageViewModel>, IRecipient<ChatMessagesMessage>
{
    private const int MaxMessageCount = 150;
    private const int MessageOverflowCount = 25;

    /// <summary>
    /// The scroll viewer clamps offsets to its range, so these infinities pin the view to the left
    /// and bottom edges.
    /// </summary>
    private static readonly Vector s_scrollEndVector = new(double.NegativeInfinity, double.PositiveInfinity);

    private readonly SoulstormNicknameProvider _soulstormNicknameProvider;
    private readonly BackgroundTaskRunner<ReceiveChatTask, NoCondition> _receiveChatTaskRunner;

    private bool _isFirstReceive = true;

    [ObservableProperty]
    private AvaloniaList<IChatMessageViewModel> _chatMessages = new();

    [ObservableProperty]
    private Vector _chatOffset = s_scrollEndVector;

    [ObservableProperty]
    private string _sendMessageText = "";

    public ChatComponentViewModel(
        SoulstormNicknameProvider soulstormNicknameProvider,
        BackgroundTaskRunner<ReceiveChatTask, NoCondition> receiveChatTaskRunner)
    {
        _soulstormNicknameProvider = soulstormNicknameProvider;
        _receiveChatTaskRunner = receiveChatTaskRunner;

        WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
        WeakReferenceMessenger.Default.Register<PathChangedMessage>(this);
        WeakReferenceMessenger.Default.Register<ChatMessagesMessage>(this);

        _receiveChatTaskRunner.RunForever(0, 3000);
    }

    public void SendMessage(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        var nickname = _soulstormNicknameProvider.LatestPlayerName ?? "Default Player";

        // The send is not awaited, so the input box clears before the server answers.
        Task.Run(async () =>
        {
            await Server.SendChatMessage(text, nickname);
        });

        SendMessageText = "";
    }

    public void Receive(ChatMessagesMessage message)
    {
        // Called on the background runner's thread; the bound list may only change on the UI thread.
        Dispatcher.UIThread.Post(() => ApplyIncoming(message.NewChatMessages));
    }

    private void ApplyIncoming(IReadOnlyList<ServerChatMessage> incomingMessages)
    {
        // Only the newest MaxMessageCount of a batch are converted, so 200 incoming skip the first
        // 50, and a batch at or under the cap skips none.
        var messagesToSkip = Math.Max(0, incomingMessages.Count - MaxMessageCount);
        ChatMessages.AddRange(ConvertChatMessagesToViewModels(incomingMessages, messagesToSkip));

        /*
         * In case the ChatComponent message queue somehow ended up with a really absurd amount of messages,
         * it basically never happens but who knows what is going to happen in the future, so this is a relatively
         * performance efficient way to cut off the old messages and to prevent any type of "freeze" in the code
         */
        if (ChatMessages.Count > MaxMessageCount + MessageOverflowCount)
        {
            // Trimming waits until the list passes 175 and then cuts back to MaxMessageCount, so
            // removal runs in batches rather than on every receive; 180 entries drop the 30
            // oldest.
            ChatMessages.RemoveRange(0, ChatMessages.Count - MaxMessageCount);
        }

        // The first batch only fills the list and never flashes or beeps.
        if (_isFirstReceive)
        {
            _isFirstReceive = false;
            return;
        }

        // All is true for an empty batch, so an empty poll never alerts either, and neither does a
        // batch made up only of the player's own messages.
        var allMessagesArePlayers = incomingMessages.All(message => message.Author == _soulstormNicknameProvider.LatestPlayerName);
        if (allMessagesArePlayers)
        {
            return;
        }
        
        if (Options.ChatFlash)
        {
            FlashWindowHelper.FlashApplicationWindow();
        }

        if (Options.MasterSound && Options.ChatSound)
        {
            // The tone overload exists only on Windows (elsewhere it throws); other systems ring the terminal bell.
            if (OperatingSystem.IsWindows()) Console.Beep(450, 300); else Console.Beep();
        }
    }

    /// <summary>
    /// Converts lazily from startIndex onward, dropping the oldest messages first.
    /// </summary>
    private static IEnumerable<IChatMessageViewModel> ConvertChatMessagesToViewModels(IReadOnlyList<ServerChatMessage> messages, int startIndex)
    {
        // We can skip the first 'startIndex' elements
        for (var i = startIndex; i < messages.Count; i++)
        {
            var message = messages[i];
            yield return message.ChatMessageType switch
            {
                ChatMessageType.DiscordRegular =>
                    new DiscordRegularChatMessageViewModel(message),

                ChatMessageType.DiscordActive =>
                    new DiscordActiveChatMessageViewModel(message),

                ChatMessageType.DiscordStaff =>
                    new DiscordStaffChatMessageViewModel(message),

                ChatMessageType.DiscordAnnouncement =>
                    new DiscordAnnouncementChatMessageViewModel(message),

                _ =>
                    new LauncherRegularChatMessageViewModel(message)
            };
        }
    }
}
