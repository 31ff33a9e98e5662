/*
 * Exposes the latest lobby info of type T and fetches newer info asynchronously.
 */
namespace GarnoTec.ClientCore.Games;

public interface ILobbyInfoUpdater<T>
{
    T LatestLobbyInfo { get; }
    Task<T> GetNewLobbyInfoAsync();
}
