namespace SongsOfConquest.Client.Menu.Main
{
    /// <summary>
    /// The camera over the map behind the main menu; it stays where its settings place it.
    /// </summary>
    public class MainMenuCameraController : AbstractCameraController
    {
        public MainMenuCameraController(Settings settings) : base(settings)
        {
        }
    }
}
