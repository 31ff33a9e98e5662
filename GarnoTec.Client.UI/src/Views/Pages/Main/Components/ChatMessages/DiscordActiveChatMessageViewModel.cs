/*
 * Wraps a server chat message as a display record for active Discord posts, with a local
 * hour-and-minute time.
 */
namespace GarnoTec.Client.UI.Views.Pages.Main.Components.ChatMessages;

using System;
using Communication;

public sealed record DiscordActiveChatMessageViewModel
	(
		string Time = "",
		string Author = "",
		string Text = ""
	) : IChatMessageViewModel
{
	public ChatMessageType Type => ChatMessageType.DiscordActive;

	/// <summary>
	/// Reads Time as UTC ticks, converts them to local time, and formats them as 24-hour HH:mm.
	/// </summary>
	public DiscordActiveChatMessageViewModel(ServerChatMessage chatMessage)
		: this(
				Time: $"{TimeZoneInfo.ConvertTimeFromUtc(new DateTime(chatMessage.Time), TimeZoneInfo.Local):HH:mm}",
				Author: chatMessage.Author,
				Text: chatMessage.Text)
	{
	}
}
