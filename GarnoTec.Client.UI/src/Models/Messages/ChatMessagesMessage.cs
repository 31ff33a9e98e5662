/*
 * An immutable record that carries a read-only list of new server chat messages.
 */
using Communication;

namespace GarnoTec.Client.UI.Models.Messages;

public sealed record ChatMessagesMessage(IReadOnlyList<ServerChatMessage> NewChatMessages);
