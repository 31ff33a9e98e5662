/*
 * Immutable record wrapping an array of PlayerModel values; the record's equality compares the
 * array reference, not its elements.
 */
using Communication;
namespace GarnoTec.Client.UI.Models.Messages.ServerStateMessages;

public sealed record PlayersInfoMessage(PlayerModel[] Players);
