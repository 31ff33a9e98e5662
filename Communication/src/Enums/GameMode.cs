namespace Communication.Enums
{
    /// <summary>
    /// Auto is 0, so an unset GameMode field reads as Auto.
    /// </summary>
    public enum GameMode
    {
        /// <summary>
        /// Auto means that game mode depends on how many slots are booked 
        /// </summary>
        Auto, // = 0

        Ffa = 1,
        PlayerSetTeams = 2, // Manual or Pairs
        Random = 3,
    }
}
