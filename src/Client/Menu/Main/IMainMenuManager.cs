/*
 * Declares the main menu's entry points. It loads maps by name or by faction index, and changes
 * scenes with optional extra container bindings. It also switches view nodes and starts hotseat,
 * skirmish and online games. Finally, it sets titles and the background image, and hides the back
 * and options buttons.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Adventure;
using System;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Client.Menu.Loading;
using Zenject;
using UnityEngine;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Client.Menu.Main;

namespace SongsOfConquest.Client.Menu.Main
{
    public interface IMainMenuManager
    {
        void LoadMap(string mapName);
        string GetMapName(int factionIndex);
        string GetRandomMapName();

        /// <summary>
        /// Both parameters are optional: extraBindings is null and shouldAbandonGame is true unless
        /// a caller passes otherwise.
        /// </summary>
        void ChangeScene(MainMenuSceneType sceneType, Action<DiContainer> extraBindings = null, bool shouldAbandonGame = true);
        Async SwitchViewNode(string nodeName, float startOverlayAlpha = 0f);
        Action<MainMenuSceneType> OnSceneLoaded { get; set; }

        void StartHotseat();
        void StartSkirmish();
        /// <summary>
        /// Unlike the other start methods, hosting returns an async bool.
        /// </summary>
        Async<bool> HostOnlineGame(HostOnlineGameSettings hostSettings);        
        void JoinOnlineAdventureGame(string joinCode);

        void SetTitle(string title, bool useTypeWriter = true);
        void SetTitle(string title, string subTitle, bool useTypeWriter = true);
        void SetBackgroundImage(Sprite sprite, bool doFadeIn = false);
        void ClearBackgroundImage(bool doFadeOut = false);
        void HideBackButton();
        void HideOptionsButton();
    }
}
