/*
 * Holds a snapshot of a game in progress, its per-player stats, tick counter and map name, and
 * prints them as text.
 */
using System;

namespace Communication.DowPackets
{
    public class InGameInfo : DowPacket
    {
        public InGamePlayerInfo[] players;
        public int gameTime;
        public string MapName;

        public override string ToString()
        {
            // Divides ticks by 8 to get seconds, e.g. 4000 ticks gives 500 s, 00:08:20.
            string str = $"ticks:{gameTime}\nTIME:{new TimeSpan(0, 0, gameTime / 8)}\n";
            for (int i = 0; i < players.Length; i++)
            {
                str += $"\np{i}:\n{players[i]}";
            }
            return str;
        }
    }
}
