using SongsOfConquest.Client.Menu.Loading;

namespace SongsOfConquest.Client.Menu
{
    // The main menu page to go back to when the scene that was opened is left.
    public class ReturnScene
    {
        public ReturnScene(MainMenuSceneType scene)
        {
            Scene = scene;
        }

        public MainMenuSceneType Scene { get; }
    }
}
