/*
 * Per-player statistics inside InGameInfo: kills and losses, resources gathered and spent,
 * research and upgrade counts, name, race, team and bot and dead flags, with a ToString that
 * prints one field per line.
 */
namespace Communication.DowPackets
{
    public class InGamePlayerInfo
    {
        public int unitsKilled;
        public int buildingsRazed;
        public int unitsLost;
        public int buildingsLost;
        public int armySize;
        public float reqGathered;
        public float pwrGathered;
        public float reqSpent;
        public float pwrSpent;
        public int researchCount;
        public int unitUpgrades;
        public int reinforcedUnits;
        public int relsCaptured;
        public string playerName;
        public int race;
        public bool bot;
        public int team;
        public bool dead;

        /// <summary>
        /// Prints unitUpgrades under the label upgradesCount and leaves out relsCaptured, so the
        /// text labels do not match the field list exactly.
        /// </summary>
        public override string ToString()
        {
            return $"unitsKilled:{unitsKilled}\nbuildingsRazed:{buildingsRazed}\nunitsLost:{unitsLost}\nbuildingsLost:{buildingsLost}\narmySize:{armySize}\nreqGathered:{reqGathered}\npwrGathered:{pwrGathered}\nreqSpent:{reqSpent}\npwrSpent:{pwrSpent}\nresearchCount:{researchCount}\nupgradesCount:{unitUpgrades}\nreinforcedUnits:{reinforcedUnits}\nplayerName:{playerName}\nrace:{race}\nbot:{bot}\nteam:{team}\ndead:{dead}\n";
        }
    }
}
