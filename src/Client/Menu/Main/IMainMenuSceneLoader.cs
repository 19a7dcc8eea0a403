using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Loading;
using System;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
    /// <summary>
    /// Handles loading / unloading MainMenuScene contexts,
    /// so we can load MenuBase-level components, maps, and builder menu's in the same scene.
    /// </summary>
    public interface IMainMenuSceneLoader
    {
        /// <summary>
        /// LoadScene and UnloadCurrentScene report success as a bool; check IsCurrentlyLoading
        /// before starting a new load.
        /// </summary>
        MainMenuSceneType CurrentlyLoadedScene { get; }
        bool IsCurrentlyLoading { get; }

        Async<bool> UnloadCurrentScene();
        /// <summary>
        /// extraBindings adds Zenject bindings to the container of the loaded scene.
        /// </summary>
        Async<bool> LoadScene(MainMenuSceneType sceneType, Action<DiContainer> extraBindings = null);
    }
}
