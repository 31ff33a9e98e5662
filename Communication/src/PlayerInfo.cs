/*
 * Player entry: name, in-game flag, optional in-game and lobby details, and an optional token.
 */
using Communication.DowPackets;

namespace Communication
{
    public class PlayerInfo
    {
        public string name;
        public bool inGame;
        public InGameInfo? inGameInfo;

        public LobbyInfo? LobbyInfo;
        public byte[]? Token { get; set; }

        public PlayerInfo()
        {
        }

        /// <summary>
        /// Leaves inGameInfo and LobbyInfo null.
        /// </summary>
        public PlayerInfo(string name, bool inGame, byte[] token)
        {
            this.name = name;
            this.inGame = inGame;
            this.Token = token;
        }
    }
}
