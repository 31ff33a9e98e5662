/*
 * Holds one chat message shown as a Discord announcement. It is built from plain strings, or from
 * a server message whose tick time is converted to local hours and minutes.
 */
namespace GarnoTec.Client.UI.Views.Pages.Main.Components.ChatMessages;

using System;
using Communication;

public sealed record DiscordAnnouncementChatMessageViewModel
	(
		string Time = "",
		string Author = "",
		string Text = ""
	) : IChatMessageViewModel
{
	public ChatMessageType Type => ChatMessageType.DiscordAnnouncement;

	/// <summary>
	/// chatMessage.Time is read as UTC ticks. For example, 18:05 UTC shows as "20:05" under a UTC+2
	/// local zone.
	/// </summary>
	public DiscordAnnouncementChatMessageViewModel(ServerChatMessage chatMessage)
		: this(
				Time: $"{TimeZoneInfo.ConvertTimeFromUtc(new DateTime(chatMessage.Time), TimeZoneInfo.Local):HH:mm}",
				Author: chatMessage.Author,
				Text: chatMessage.Text)
	{
	}
}
