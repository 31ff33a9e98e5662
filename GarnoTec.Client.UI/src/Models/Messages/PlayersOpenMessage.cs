/*
 * Carries whether the players list is open; the footer sends it whenever that state changes.
 */
namespace GarnoTec.Client.UI.Models.Messages;

public sealed record PlayersOpenMessage(bool PlayersOpen);
