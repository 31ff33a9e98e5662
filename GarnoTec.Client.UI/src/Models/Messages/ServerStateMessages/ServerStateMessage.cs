/*
 * Immutable record carrying one IsOnline flag; two instances with the same flag compare equal.
 */
namespace GarnoTec.Client.UI.Models.Messages.ServerStateMessages;

public sealed record ServerStateMessage(bool IsOnline);
