namespace Communication.Enums
{
    /// <summary>
    /// ModExclusive is 0, so a default FolderType means exclusive.
    /// </summary>
    public enum FolderType : byte
    {
        /// <summary>
        /// Folder must be excluded with other mods
        /// </summary>
        ModExclusive,

        /// <summary>
        /// File can be overlapped with the others mods and folder doesn't need to be exclusive
        /// </summary>
        ModShared,

        /// <summary>
        /// File or folder must not exist
        /// </summary>
        MustNotExist,
    }
}
