using System;
using Zenject;

namespace SongsOfConquest.Client.Menu.Loading
{
    /// <summary>
    /// Remembers which main-menu page to show, with its bindings, across the load of the main menu scene.
    /// </summary>
    public static class MainMenuSceneUtility
    {
        public static MainMenuSceneType SceneType { get; private set; } = MainMenuSceneType.Title;
        public static Action<DiContainer> ExtraBindings { get; private set; }

        public static void SetMainMenuSceneType(MainMenuSceneType sceneType, Action<DiContainer> extraBindings)
        {
            SceneType = sceneType;
            ExtraBindings = extraBindings;
        }

        /// <summary>
        /// Pages that load additively over the main menu scene; the others are scenes of their own.
        /// </summary>
        public static bool IsMainMenuOverlayScene(MainMenuSceneType sceneType)
        {
            switch (sceneType)
            {
                case MainMenuSceneType.TutorialNewPlayerEntry:
                case MainMenuSceneType.OtherTestsAndStuff:
                case MainMenuSceneType.OnlineAdventureSelect:
                case MainMenuSceneType.BattleOnlyQuickPlay:
                case MainMenuSceneType.ModBrowser:
                    return false;
                default:
                    return true;
            }
        }
    }
}
