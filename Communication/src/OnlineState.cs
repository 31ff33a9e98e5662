/*
 * Snapshot of online activity: games in play, open lobbies and connected players, plus a version
 * number, an authentication flag and the last map update time. Nested types describe the entries
 * of each list: a game in progress holds its own Player array, and an open game describes its
 * slots and observers. Every member is a public field or property with no checks, and the
 * parameterless constructors leave arrays and strings null.
 */
using Communication.Enums;

namespace Communication
{
    public class OnlineState
    {
        public bool Authenticated { get; set; }
        public long LastMapsUpdateTime { get; set; }
        
        public GameInProgress[] gamesInProcess;
        public OpenGame[] openGames;
        public Client[] onlinePlayers;
        public int version;

        /// <summary>
        /// The arrays are stored by reference, so later changes by the caller show through.
        /// </summary>
        public OnlineState(GameInProgress[] gamesInProcess, OpenGame[] openGames, Client[] onlinePlayers, int version, bool authenticated, long lastMapsUpdateTime)
        {
            this.gamesInProcess = gamesInProcess;
            this.openGames = openGames;
            this.onlinePlayers = onlinePlayers;
            this.version = version;

            this.Authenticated = authenticated;
            this.LastMapsUpdateTime = lastMapsUpdateTime;
        }

        public OnlineState()
        {
        }

        /// <summary>
        /// One connected player: in-game flag, name, account id and Mmr.
        /// </summary>
        public class Client
        {
            public bool inGame;
            public string name;
            public int accountId;
            public float Mmr;

            /// <summary>
            /// Parameters follow the field order: inGame, name, accountId, mmr.
            /// </summary>
            public Client(bool inGame, string name, int accountId, float mmr)
            {
                this.inGame = inGame;
                this.name = name;
                this.accountId = accountId;
                Mmr = mmr;
            }

            public Client()
            {
            }
        }

        /// <summary>
        /// A running game: a gameTime integer, its players and the map name.
        /// </summary>
        public class GameInProgress
        {
            public int gameTime;
            public Player[] players;
            public string MapName;

            public GameInProgress(int gameTime, Player[] players, string mapName)
            {
                this.gameTime = gameTime;
                this.players = players;
                MapName = mapName;
            }

            public GameInProgress()
            {
            }
        }

        /// <summary>
        /// One participant: race and team numbers, buildings razed and lost, units killed and lost,
        /// and a name.
        /// </summary>
        public class Player
        {
            public int race;
            public int team;
            public int buildingsRazed;
            public int buildingsLost;
            public int unitsKilled;
            public int unitsLost;
            public string name;
            
            public Player(int race, int team, int buildingsRazed, int buildingsLost, int unitsKilled, int unitsLost, string name)
            {
                this.race = race;
                this.team = team;
                this.buildingsRazed = buildingsRazed;
                this.buildingsLost = buildingsLost;
                this.unitsKilled = unitsKilled;
                this.unitsLost = unitsLost;
                this.name = name;
            }

            public Player()
            {
            } 
        }

        /// <summary>
        /// A listed lobby; every text field is nullable, and so are GameMode and TeamsCount.
        /// </summary>
        public class OpenGame
        {
            public string? gameName;
            public bool hasPassword;
            public string? map;
            public string? mod;
            public string? modVersion;
            public string? engine;
            public string? engineVersion;
            public int PlayersInGame;
            public int TotalSlots;
            public int TotalObservers;
            public int ObserversInGame;
            public GameMode? GameMode;
            public int? TeamsCount;

            /// <summary>
            /// Here totalSlots comes before playersInGame, although PlayersInGame is declared first
            /// and the shorter constructor takes playersInGame first; swapping the two ints
            /// compiles without error.
            /// </summary>
            public OpenGame(string? gameName, bool hasPassword, string? map, string? mod, string? modVersion,
                string? engine, string? engineVersion, int totalSlots, int playersInGame, int totalObservers,
                int observersInGame, GameMode? gameMode, int? teamsCount)
            {
                this.gameName = gameName;
                this.hasPassword = hasPassword;
                this.map = map;
                this.mod = mod;
                this.modVersion = modVersion;
                this.engine = engine;
                this.engineVersion = engineVersion;
                this.TotalSlots = totalSlots;
                this.PlayersInGame = playersInGame;
                this.TotalObservers = totalObservers;
                this.ObserversInGame = observersInGame;
                this.GameMode = gameMode;
                this.TeamsCount = teamsCount;
            }

            /// <summary>
            /// Sets only the counts, the mode and the team count; the name, map, mod and engine
            /// strings stay null and hasPassword stays false.
            /// </summary>
            public OpenGame(int playersInGame, int totalSlots, int totalObservers, int observersInGame,
                GameMode? gameMode, int? teamsCount)
            {
                this.PlayersInGame = playersInGame;
                this.TotalSlots = totalSlots;
                this.TotalObservers = totalObservers;
                this.ObserversInGame = observersInGame;
                this.GameMode = gameMode;
                this.TeamsCount = teamsCount;
            }
        }
    }
}
