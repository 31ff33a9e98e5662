/*
 * Fetches the latest lobby state once per run and turns it into list rows. Open games become Room
 * rows with a mode label and a player-count status. Games in progress become InProgress rows with
 * team layout, player names and either elapsed time or a loading text. Unless cancellation was
 * requested meanwhile, it then publishes the online players and both game lists through the
 * default weak messenger.
 */
using Communication;
using Communication.Enums;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Models.Messages.ServerStateMessages;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

namespace GarnoTec.Client.UI.Services.Tasks;

public sealed class ReceiveGameInfoTask : IBackgroundTask
{
	private readonly SoulstormLobbyInfoUpdater _soulstormLobbyInfoUpdater;
	private readonly LocaleManager _localeManager;

	public ReceiveGameInfoTask(SoulstormLobbyInfoUpdater soulstormLobbyInfoUpdater, LocaleManager localeManager)
	{
		_soulstormLobbyInfoUpdater = soulstormLobbyInfoUpdater;
		_localeManager = localeManager;
	}

	public async Task Run(CancellationToken token)
	{
		var serverState = await _soulstormLobbyInfoUpdater.GetNewLobbyInfoAsync();
		
		var currentGames = new List<GameModel>(serverState.openGames.Length);
		foreach (var openGame in serverState.openGames)
		{
			// The lock prefix becomes part of the display name, so search also matches it.
			// The server may leave an open game's texts null (OnlineState.OpenGame); search, the mod filter and sorting need strings.
			var name = (openGame.hasPassword ? "🔒 " : "") + (openGame.gameName ?? "").Trim();
			currentGames.Add(new GameModel(
				GenerateModeString(openGame),
				name.Trim(),
				openGame.hasPassword,
				openGame.map ?? "",
				LocaleManager.GetDummyLocalizedText(GenerateStateString(openGame)),
				GameModelType.Room,
				openGame.mod ?? "",
				openGame.engineVersion ?? ""
			));
		}

		var gamesInProgress = new List<GameModel>(serverState.gamesInProcess.Length);
		foreach (var game in serverState.gamesInProcess)
		{
			ILocalizedText state;
			if (game.gameTime != 0)
			{
				// The raw time divided by 8 is taken as seconds; e.g. 28800 gives 3600 s, shown as
				// 01:00:00. The hh part leaves out whole days.
				var ts = TimeSpan.FromSeconds(game.gameTime / 8d);
				state = LocaleManager.GetDummyLocalizedText(ts.ToString("hh\\:mm\\:ss"));
			}
			else
			{
				// A time of zero shows the localized loading text instead of a clock.
				state = _localeManager["GameList.Loading"];
			}
			var players = string.Join(", ", game.players.OrderBy(x => x.team).Select(x => x.name));
			var groups = game.players.GroupBy(x => x.team).OrderBy(x => x.Key).Select(x => x.Count()).ToArray();
			// Team sizes are listed in team order. More than two teams of one player each give
			// "FFA"; otherwise the sizes are joined, e.g. teams of 2 and 2 give "2x2" and two
			// single players give "1x1".
			var gameType = groups.Length > 2 && groups.All(x => x == 1) ? "FFA" : string.Join('x', groups);
			gamesInProgress.Add(new GameModel(gameType, players, false, game.MapName ?? "", state, GameModelType.InProgress, "", "", game.gameTime));
		}

		// Checked only after the lists are built. The fetch does not take the token, so a
		// cancelled run still waits for it but sends nothing.
		if (token.IsCancellationRequested)
			return;
		
		WeakReferenceMessenger.Default.Send(new PlayersInfoMessage(serverState.onlinePlayers
			.Select(x => new PlayerModel(x.inGame, x.name, x.Mmr)).ToArray()));
		
		WeakReferenceMessenger.Default.Send(new GamesMessage(currentGames, gamesInProgress));
	}

	private string GenerateStateString(OnlineState.OpenGame openGame)
	{
		// Shows players excluding observers over slots excluding observer slots, plus free
		// observer slots if there are any. E.g. 5 players with 1 observer, in 8 slots of which 2
		// are for observers, gives "4/6 +1".
		var result = $"{openGame.PlayersInGame - openGame.ObserversInGame}" +
		             $"/{openGame.TotalSlots - openGame.TotalObservers}";

		if (openGame.TotalObservers - openGame.ObserversInGame > 0)
			result += $" +{openGame.TotalObservers - openGame.ObserversInGame}";
		return result;
	}
	
	private string GenerateModeString(OnlineState.OpenGame openGame)
	{
		string GetTeams()
		{
			// Player slots divided by teams, rounded up: 6 slots in 2 teams give 3 and "3x3", and
			// 5 slots also give 3.
			var playersInTeam = (openGame.TotalSlots - openGame.TotalObservers + openGame.TeamsCount - 1) / openGame.TeamsCount;
			return string.Join('x', Enumerable.Repeat<int?>(playersInTeam, openGame.TeamsCount!.Value));
		}
		
		// The TeamsCount > 0 guards keep GetTeams from dividing by zero or reading a null count.
		// When a guard fails, the label falls through to the mode's own name.
		return openGame.GameMode switch
		{
			GameMode.PlayerSetTeams => "Set team",
			GameMode.Ffa => openGame.TotalSlots - openGame.TotalObservers == 2 ? "1x1" : "FFA",
			GameMode.Auto when openGame.TeamsCount > 0 => GetTeams() + " AT",
			GameMode.Random when openGame.TeamsCount > 0 => GetTeams() + " RT",
			_ => openGame.GameMode!.ToString()!
		};
	}
}
