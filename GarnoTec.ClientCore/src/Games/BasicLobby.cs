/*
 * Abstract base for lobbies that keep their latest info of type T, fetch fresh info asynchronously
 * and hold two server HTTP clients.
 */
using GarnoTec.Api.Server;

namespace GarnoTec.ClientCore.Games;

public abstract class BasicLobby<T> : ILobbyInfoUpdater<T>
{
	public abstract T LatestLobbyInfo { get; protected set; }
	public abstract Task<T> GetNewLobbyInfoAsync();
	protected abstract ServerHttpClient hc { get; set; }
	protected abstract ServerHttpClient chatHc { get; set; }
}
