/*
 * Chat message shapes that share a Text property from an abstract base. The client-sent form adds
 * an author and a byte token. The server-sent form adds a type, a timestamp, an author and an
 * optional account id. The parameterless constructors leave every property null or at its default.
 */
namespace Communication
{
    public abstract class BaseChatMessage
    {
        public string Text { get; set; }

        public BaseChatMessage()
        {
        }

        public BaseChatMessage(string text)
        {
            this.Text = text;
        }
    }

    public sealed class ClientChatMessage : BaseChatMessage
    {
        public string Author { get; set; }
        public byte[] AuthorizationToken { get; set; }

        public ClientChatMessage()
        {
        }

        /// <summary>
        /// Text is set through the base constructor; author and token are stored as given, with no
        /// null check.
        /// </summary>
        public ClientChatMessage(string author, string text, byte[] authorizationToken) : base(text)
        {
            this.Author = author;
            this.AuthorizationToken = authorizationToken;
        }
    }

    public sealed class ServerChatMessage : BaseChatMessage
    {
        public ChatMessageType ChatMessageType { get; set; }

        /// <summary>
        /// Time - ms since some time in the past
        /// </summary>
        public long Time { get; set; }

        /// <summary>
        /// Nickname
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Optional accountId for external systems that need to link message to particular account
        /// </summary>
        public int? AccountId { get; set; }

        public ServerChatMessage()
        {
        }

        /// <summary>
        /// Assigns Text through the inherited property rather than the base constructor, which
        /// gives the same result.
        /// </summary>
        public ServerChatMessage(ChatMessageType chatMessageType, long time, string author, string text, int? accountId)
        {
            ChatMessageType = chatMessageType;
            Time = time;
            Author = author;
            Text = text;
            AccountId = accountId;
        }
    }
}
