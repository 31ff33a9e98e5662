/*
 * An immutable record that holds two game lists: opened games and started games.
 */
namespace GarnoTec.Client.UI.Models.Messages;

public sealed record GamesMessage(List<GameModel> OpenedGames, List<GameModel> StartedGames);
