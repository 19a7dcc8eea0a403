namespace SongsOfConquest.Client.Menu.Main
{
    /// <summary>
    /// Project-wide holder of the main menu manager of the loaded main menu scene; null outside it.
    /// </summary>
    public class MainMenuManagerContainer
    {
        public IMainMenuManager CurrentManager { get; set; }
    }
}
