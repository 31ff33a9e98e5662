/*
 * Turns a server chat message into an immutable record shown as a Discord staff entry, keeping
 * author and text plus a short local clock time.
 */
using System;
using Communication;

namespace GarnoTec.Client.UI.Views.Pages.Main.Components.ChatMessages;

public sealed record DiscordStaffChatMessageViewModel(
    string Time = "",
    string Author = "",
    string Text = "")
    : IChatMessageViewModel
{
    public ChatMessageType Type => ChatMessageType.DiscordStaff;

    /// <summary>
    /// The Time ticks are taken as UTC, shifted to the machine's zone and cut to hours and minutes,
    /// dropping the date and seconds.
    /// </summary>
    public DiscordStaffChatMessageViewModel(ServerChatMessage chatMessage)
        : this(
            Time: $"{TimeZoneInfo.ConvertTimeFromUtc(new DateTime(chatMessage.Time), TimeZoneInfo.Local):HH:mm}",
            Author: chatMessage.Author,
            Text: chatMessage.Text)
    {
    }
}
