/*
 * Options for a scene load. By default it uses a loading screen that waits for input and has no
 * auto close timer.
 */
namespace SongsOfConquest.Client.Menu.Loading
{
    public class SceneLoaderOptions
    {
        /// <summary>
        /// Each access builds a fresh instance, so callers can change it without affecting others.
        /// </summary>
        public static SceneLoaderOptions NoLoadingScreen => new SceneLoaderOptions { UseLoadingScreen = false, RequireInputToContinue = false };
        public static SceneLoaderOptions LoadingScreen => new SceneLoaderOptions();

        public bool UseLoadingScreen { get; set; } = true;
        public bool RequireInputToContinue { get; set; } = true;
        public bool UseAutoCloseTimer { get; set; }
    }
}
