/*
 * Declares the menu services a scene exposes to client code. These cover localization and scene
 * loading, menus opened and closed by type, the codex, pause, options and popups. They also cover
 * the hand-off of game state when an adventure or battle is synced, abandoned or restarted.
 */
using Zenject;
using System;
using UnityEngine;
using SongsOfConquest.Client.Menu.Loading;
using Fennelia.Utilities;
using Fennelia.Networking;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// The top-level menu system of a scene: a stack of open menus and the common popups.
    /// </summary>
    public interface IMenuSystem : IPopup
    {
        ILocalizationHandler Localization { get; }
        ISceneLoader SceneLoader { get; }
        Async ShowCodex();
        void HideCodex();
        void ShowGamepadControls();
        /// <summary>
        /// Takes an owner object, as HideBlockingMessage does too.
        /// </summary>
        void ShowBlockingMessage(object owner, string header, string message);
        void HideBlockingMessage(object owner);
        Action OnMenuOpen { get; set; }
        Action OnMenuClosed { get; set; }
        void OpenMenu<T>() where T : IMenu;
        void CloseMenu();
        bool IsOpen<T>() where T : IMenu;
        /// <summary>
        /// Resolves asynchronously with a bool. By default the popup animates upward and sits at
        /// the popup input level.
        /// </summary>
        Async<bool> ShowConfirmPopup(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp = true, InputLevel level = InputLevel.Popup);
        void QuitApplication();
        void HidePause();
        void ShowPause(bool animate = false);
        /// <summary>
        /// Follows the try pattern: gameMode is meaningful only when this returns true.
        /// </summary>
        bool TryGetGameModeForCurrentGame(out AdventureGameMode gameMode);
        void ShowLoadGame(AdventureGameMode gameMode = AdventureGameMode.SinglePlayer);
        void SyncAdventureState(bool isForceResync, bool isInBattle, IGame game, NetworkLocation networkLocation, MapSettings mapSettings, FactionTypes mainFaction);
        void SyncBattleState(bool isForceResync, IGame game, NetworkLocation networkLocation, GameMode gameMode);
        void RestartCampaignMission();
        bool IsCampaignValid();
        void CloseOptions();
        void ShowOptions();
        /// <summary>
        /// The two overloads differ only in the kind of scene loaded next. extraBindings is
        /// optional and, when given, receives a DiContainer.
        /// </summary>
        void AbandonGame(IGame game, MainMenuSceneType nextScene, Action<DiContainer> extraBindings = null);
        void AbandonGame(IGame game, SceneType nextScene, Action<DiContainer> extraBindings = null);
        void ShowBugReporter(bool wasAutomatic);
    }
}
