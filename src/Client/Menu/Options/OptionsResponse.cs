namespace SongsOfConquest.Client.Menu.Options
{
    /// <summary>
    /// The options menu can be exited in multiple ways, in cases where an async has been handed back to a
    /// previous menu.
    /// This tells you what way it was exited.
    /// </summary>
    public enum OptionsResponse
    {
        Close,
        ExitToMenu,
        QuitApplication,
        OpenPause
    }
}
