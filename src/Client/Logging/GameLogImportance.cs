namespace SongsOfConquest.Client.Logging
{
    // used when the game log is small
    public enum GameLogImportance
    {
        /// <summary>
        /// Important entries are still shown while the log is collapsed.
        /// </summary>
        Normal,
        Important
    }
}
