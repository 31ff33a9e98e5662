/*
 * Runs the main page's chat panel. Outgoing text goes to the server under the player's latest
 * Soulstorm nickname. Incoming ChatMessagesMessage batches arrive through the weak-reference
 * messenger and become one message view model per chat type, built on the UI thread. The
 * constructor registers for page, path and chat messages, then starts the background
 * chat-receiving task with RunForever. ChatMessages holds at most MaxMessageCount plus
 * MessageOverflowCount items once each batch has been added.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.Client.UI.ViewModels.Items.ChatMessages;
using GarnoTec.Client.UI.ViewModels.Pages;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Interfaces;
using Avalonia.Collections;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;

namespace GarnoTec.Client.UI.ViewModels.Components.Main;

public partial class ChatComponentViewModel : PageComponentViewModelBase<MainPageViewModel>, IRecipient<ChatMessagesMessage>
{
	/// <summary>
	/// Number of messages kept after a trim, and also the most taken from any single batch.
	/// </summary>
	private const int MaxMessageCount = 150;
	/// <summary>
	/// Slack allowed above MaxMessageCount before a trim, so old messages are removed in chunks
	/// rather than one at a time.
	/// </summary>
	private const int MessageOverflowCount = 25;
	
	private readonly SoulstormNicknameProvider _soulstormNicknameProvider;
	private readonly IUserCommunicationService _userCommunicationService;
	private readonly IResourceService _resourceService;
	private readonly BackgroundTaskRunner<ReceiveChatTask, PageChangedTaskCondition<MainPageViewModel>> _receiveChatTaskRunner;
	
	[ObservableProperty]
	private string _sendMessageText = "";
	
	[ObservableProperty]
	private AvaloniaList<IChatMessageViewModel> _chatMessages = new AvaloniaList<IChatMessageViewModel>();

	/// <summary>
	/// UTC tick count of the most recent send, set by SendMessage.
	/// </summary>
	private long _lastSendTicks = 0;

	public ChatComponentViewModel(
		SoulstormNicknameProvider soulstormNicknameProvider,
		IUserCommunicationService userCommunicationService,
		IResourceService resourceService,
		BackgroundTaskRunner<ReceiveChatTask, PageChangedTaskCondition<MainPageViewModel>> receiveChatTaskRunner)
	{
		_soulstormNicknameProvider = soulstormNicknameProvider;
		_userCommunicationService = userCommunicationService;
		_resourceService = resourceService;
		_receiveChatTaskRunner = receiveChatTaskRunner;
		
		WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
		WeakReferenceMessenger.Default.Register<PathChangedMessage>(this);
		WeakReferenceMessenger.Default.Register<ChatMessagesMessage>(this);
		
		_receiveChatTaskRunner.RunForever();
	}

	public void SendMessage(string text)
	{
		// Empty or whitespace-only input is ignored, and the text box keeps its contents.
		if (string.IsNullOrWhiteSpace(text))
		{
			return;
		}

		string nickname = _soulstormNicknameProvider.LatestPlayerName ?? "Default Player";
		// The send runs on the thread pool and is not awaited, so the UI thread doesn't wait on
		// it, and the text box is cleared at once whatever the send's outcome.
		Task.Run(() => Server.SendChatMessage(text, nickname));
		_lastSendTicks = DateTime.UtcNow.Ticks;
		SendMessageText = "";
	}
	
	public void Receive(ChatMessagesMessage message)
	{
		if (!_isActive)
		{
			return;
		}

		var newMessages = message.Value.NewChatMessages;
		// Only the newest MaxMessageCount entries of a batch are shown: a batch of 200 gives
		// startIndex 50, so items 50 to 199 are added.
		int startIndex = Math.Max(0, newMessages.Count - MaxMessageCount);
		
		// The bound list is changed only on the UI thread, and Post queues that work without
		// making the sender wait.
		Dispatcher.UIThread.Post(() =>
		{
			for (int i = startIndex; i < newMessages.Count; i++)
			{
				ChatMessages.Add(newMessages[i].ChatMessageType switch
				{
					Communication.ChatMessageType.ServerText => new LauncherRegularChatMessageViewModel(newMessages[i]),
					Communication.ChatMessageType.UserMessage => new DiscordRegularChatMessageViewModel(newMessages[i]),
					Communication.ChatMessageType.UserMessageActive => new DiscordActiveChatMessageViewModel(newMessages[i]),
					Communication.ChatMessageType.UserMessageStaff => new DiscordStaffChatMessageViewModel(newMessages[i]),
					Communication.ChatMessageType.AnnouncementMessage => new DiscordAnnouncementChatMessageViewModel(newMessages[i])
				});
			}

			// Trimming starts only above 175 items and then drops the oldest down to 150; for
			// example, 180 items removes the first 30.
			if (ChatMessages.Count > MaxMessageCount + MessageOverflowCount)
			{
				ChatMessages.RemoveRange(0, ChatMessages.Count - MaxMessageCount);
			}
		});
	}
}
