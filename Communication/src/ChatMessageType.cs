/*
 * Chat message kinds: one launcher kind, four Discord kinds.
 */
namespace Communication
{
    public enum ChatMessageType
    {
        LauncherRegular,
        DiscordRegular,
        DiscordActive,
        DiscordStaff,
        DiscordAnnouncement
    }
}
