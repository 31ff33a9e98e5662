namespace Communication.Enums
{
    /// <summary>
    /// Describes purpose of the block.
    /// This block contains all player actions for next N (ActionsTicksCount) ticks
    /// </summary>
    public enum ReplayActionBlockType : int
    {
        /// <summary>
        /// Means that this actions block is a regular one
        /// </summary>
        Default,

        /// <summary>
        /// Means that this action block is for showing text message
        /// </summary>
        Message
    }
}
