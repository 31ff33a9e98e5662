/*
 * Names four events: game loading, game started, player joined and player left.
 */
namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;

public enum ConsoleReaderEvent
{
    GameStartLoading,
    GameStarted,
    PlayerJoined,
    PlayerLeft,
}
