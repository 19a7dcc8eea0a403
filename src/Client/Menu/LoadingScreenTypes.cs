namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Ids of the loading screen definitions in the loading screen manifest; 0 means none.
    /// </summary>
    public enum LoadingScreenTypes : ushort
    {
        DefaultDetailedInGame = 1,
    }
}
