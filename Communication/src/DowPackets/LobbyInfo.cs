using System;
using Communication.Enums;

namespace Communication.DowPackets
{
    /// <summary>
    /// GameMode defaults to Auto and TeamsCount to 0 when not computed.
    /// </summary>
    public class LobbyInfo
    {
        public GameMode GameMode { get; set; }
        /// <summary>
        /// Is calculated only if game mode is player set teams
        /// </summary>
        public int TeamsCount { get; set; }
        public Guid HostRoomUid { get; set; }
    }
}
