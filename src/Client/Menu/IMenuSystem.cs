using Zenject;
using System;
using System.Linq;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Menu.Options;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.BugReporting;
using Fennelia.Utilities;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using _4_ServerSharedLayer;
using _8_UILayer.ClientView.Menu.Paus;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Options.AudioOptions;
using SongsOfConquest.Client.Menu.Options.OptionsToggle;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using UnityEngine.UI;
using TMPro;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Client.Battle.AsyncOperations;
using SongsOfConquest.Client.Game.AsyncOperations;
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
        void ShowBlockingMessage(object owner, string header, string message);
        void HideBlockingMessage(object owner);
        Action OnMenuOpen { get; set; }
        Action OnMenuClosed { get; set; }
        void OpenMenu<T>() where T : IMenu;
        void CloseMenu();
        bool IsOpen<T>() where T : IMenu;
        Async<bool> ShowConfirmPopup(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp = true, InputLevel inputLevel = InputLevel.Popup);
        void QuitApplication();
        void HidePause();
        void ShowPause(bool animate = false);
        bool TryGetGameModeForCurrentGame(out AdventureGameMode gameMode);
        void ShowLoadGame(AdventureGameMode gameMode = AdventureGameMode.SinglePlayer);
        void SyncAdventureState(bool isForceResync, bool isInBattle, IGame game, NetworkLocation networkLocation, MapSettings mapSettings, FactionTypes mainFaction);
        void SyncBattleState(bool isForceResync, IGame game, NetworkLocation networkLocation, GameMode gameMode);
        void RestartCampaignMission();
        bool IsCampaignValid();
        void CloseOptions();
        void ShowOptions();
        void AbandonGame(IGame game, MainMenuSceneType nextScene, Action<DiContainer> extraBindings = null);
        void AbandonGame(IGame game, SceneType nextScene, Action<DiContainer> extraBindings = null);
        void ShowBugReporter(bool wasAutomatic);
    }
}
