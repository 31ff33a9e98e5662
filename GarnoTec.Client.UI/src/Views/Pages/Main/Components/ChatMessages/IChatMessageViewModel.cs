/*
 * A read-only view of one chat entry: its type, time, author and text.
 */
using Communication;

namespace GarnoTec.Client.UI.Views.Pages.Main.Components.ChatMessages;

public interface IChatMessageViewModel
{
    ChatMessageType Type { get; }
    string Time { get; }
    string Author { get; }
    string Text { get; }
}
