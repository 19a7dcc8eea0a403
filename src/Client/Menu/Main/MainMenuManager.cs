using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Adventure.AsyncOperations.Utils;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using DG.Tweening;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
    /// <summary>
    /// Drives the main menu scene: shows the page that was asked for when the scene was loaded,
    /// switches pages through the overlay scene loader, and holds the title, background and buttons.
    /// </summary>
    public class MainMenuManager : IMainMenuManager, IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UITextMesh TitleText;
            public UITextMesh SubTitleText;
            public UIImage BackgroundImage;
            public UIButton BackButton;
            public UIButton OptionsButton;
            // The overlay that covers the screen as the camera jumps to another view node, faded out after.
            public CanvasGroup ViewOverlay;
            // The camera's named spots over the map behind the menu.
            public System.Collections.Generic.List<ViewNode> ViewNodes = new System.Collections.Generic.List<ViewNode>();
            // The maps the menu can show behind it, each of a faction.
            public System.Collections.Generic.List<FactionMap> Maps = new System.Collections.Generic.List<FactionMap>();
        }

        [Serializable]
        public class ViewNode
        {
            public string Name;
            public Vector3 Position;
            public Vector3 EulerAngles;
        }

        [Serializable]
        public class FactionMap
        {
            public int FactionIndex;
            public string MapName;
        }

        // The seconds the overlay takes to fade out once the camera stands at a new view node.
        private const float ViewOverlayFadeDuration = 0.5f;

        private readonly Settings _settings;
        private readonly IMainMenuSceneLoader _mainMenuSceneLoader;
        private readonly MainMenuManagerContainer _container;
        private readonly IMenuSystemManager _menuSystemManager;
        private readonly ISceneLoader _sceneLoader;
        private readonly Fennelia.Networking.ILavaNetManager _lavaNet;
        private readonly IAdventureMapProvider _mapProvider;

        private readonly MainMenuCameraController _camera;

        public MainMenuManager(Settings settings, IMainMenuSceneLoader mainMenuSceneLoader, MainMenuManagerContainer container, IMenuSystemManager menuSystemManager, ISceneLoader sceneLoader,
            Fennelia.Networking.ILavaNetManager lavaNet, IAdventureMapProvider mapProvider, MainMenuCameraController camera)
        {
            _camera = camera;
            _settings = settings;
            _mainMenuSceneLoader = mainMenuSceneLoader;
            _container = container;
            _menuSystemManager = menuSystemManager;
            _sceneLoader = sceneLoader;
            _lavaNet = lavaNet;
            _mapProvider = mapProvider;
        }

        public Action<MainMenuSceneType> OnSceneLoaded { get; set; }
        public string CurrentViewNode { get; private set; }

        public void Initialize()
        {
            _container.CurrentManager = this;
            QFSW.QC.QuantumConsoleProcessor.Register(this);
            _settings.OptionsButton.OnClicked += HandleOptionsClicked;
            _settings.BackButton.OnClicked += HandleBackClicked;
            _settings.ViewOverlay.alpha = 0f;
            // The page asked for is taken before the next load is set back to the title, as the page may load on at once.
            MainMenuSceneType sceneType = MainMenuSceneUtility.SceneType;
            Action<DiContainer> extraBindings = MainMenuSceneUtility.ExtraBindings;
            MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
            ChangeScene(sceneType, extraBindings, false);
        }

        public void Dispose()
        {
            _settings.OptionsButton.OnClicked -= HandleOptionsClicked;
            _settings.BackButton.OnClicked -= HandleBackClicked;
            QFSW.QC.QuantumConsoleProcessor.Unregister(this);
            if (_container.CurrentManager == this)
            {
                _container.CurrentManager = null;
            }
        }

        public void ChangeScene(MainMenuSceneType sceneType, Action<DiContainer> extraBindings = null, bool shouldAbandonGame = true)
        {
            // The page of an online game just hosted or joined: the game goes on to its lobby, as a quick join's does.
            if (sceneType == MainMenuSceneType.MultiplayerAdventureMap && _lavaNet.currentGame != null)
            {
                if (_lavaNet.currentGame.isHosting)
                {
                    AOHostOnlineGame.HostGame(_menuSystemManager.Main, _lavaNet.currentGame, new HostOnlineGameSettings { Type = HostOnlineGameType.New, GameMode = Fennelia.Networking.GameMode.MultiPlayer });
                }
                else
                {
                    AOJoinGame.JoinGame(_menuSystemManager.Main, _lavaNet.currentGame, Fennelia.Networking.GameMode.MultiPlayer, null, 0);
                }
                return;
            }

            // The campaign page handed a campaign and its progress (the end of its intro or outro) goes on to that campaign's map.
            if (sceneType == MainMenuSceneType.Campaign && extraBindings != null)
            {
                _sceneLoader.Load(SceneType.CampaignMapSelect, SceneLoaderOptions.NoLoadingScreen, extraBindings);
                return;
            }

            if (shouldAbandonGame && _menuSystemManager.Main != null)
            {
                _menuSystemManager.Main.CloseMenu();
            }
            // A listed game that this client joined is left, which frees its seat there.
            if (shouldAbandonGame && _lavaNet.currentGame?.isOnline == true && !_lavaNet.currentGame.isHosting)
            {
                _lavaNet.LeaveOnlineLobby();
            }
            _settings.BackButton.Active = sceneType != MainMenuSceneType.Title && sceneType != MainMenuSceneType.Menu && sceneType != MainMenuSceneType.MainMenu;
            _settings.OptionsButton.Active = true;

            _mainMenuSceneLoader.UnloadCurrentScene().Wait(unloaded =>
            {
                _mainMenuSceneLoader.LoadScene(sceneType, extraBindings).Wait(loaded =>
                {
                    if (loaded)
                    {
                        OnSceneLoaded.SafeInvoke(sceneType);
                    }
                });
                // The loader remembers the overlay page it loads; a later plain load of the main menu starts at the title.
                if (MainMenuSceneUtility.IsMainMenuOverlayScene(sceneType))
                {
                    MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
                }
            });
        }

        // The camera jumps to the named view node under the overlay, which starts at the given alpha and fades out; done when it is clear.
        public Async SwitchViewNode(string nodeName, float startOverlayAlpha = 0f)
        {
            ViewNode node = _settings.ViewNodes.Find(x => x.Name == nodeName);
            if (node == null)
            {
                Debug.LogError("The main menu has no view node named " + nodeName);
                return Async.MakePrecompleted();
            }
            CurrentViewNode = nodeName;
            _camera.Position = node.Position;
            if (Camera.main != null)
            {
                Camera.main.transform.eulerAngles = node.EulerAngles;
            }

            var switched = new Async();
            _settings.ViewOverlay.DOKill();
            _settings.ViewOverlay.alpha = startOverlayAlpha;
            _settings.ViewOverlay.DOFade(0f, ViewOverlayFadeDuration).OnComplete(switched.Complete);
            return switched;
        }

        // Plays the game's map of that name at once: a quick play of its seats (this player on the first, the computer on the others),
        // which builds the match and opens the adventure. The console's load-map asks for it.
        [QFSW.QC.Command("load-map")]
        public void LoadMap(string mapName)
        {
            _mapProvider.GetInternalSkirmishLevelsData().FromUniTask().Wait(maps => _mapProvider.GetRandomLevelsData().FromUniTask().Wait(randomMaps =>
            {
                MapProviderData map = maps.Find(x => x.name == mapName) ?? randomMaps.Find(x => x.name == mapName);
                if (map == null)
                {
                    Debug.LogWarning("No map is called " + mapName);
                    return;
                }
                _mapProvider.GetLevelMetadata(map).FromUniTask().Wait(metadata => _sceneLoader.StartAsyncOperation(container =>
                {
                    container.Bind<MapProviderData>().FromInstance(map).AsSingle();
                    container.Bind<LevelStartInfo>().FromInstance(new LevelStartInfo { Mode = AdventureGameMode.Quickplay, MapProviderData = map }).AsSingle();
                    container.Bind<QuickPlaySettings>().FromInstance(QuickPlaySettings.ForSeats(metadata.GetTotalPlayerCount())).AsSingle();
                    // The map is played as it is, with nothing to change after the game is built.
                    container.Bind<IAdventureGamePostProcessor>().FromInstance(null).AsSingle();
                    container.BindInterfacesAndSelfTo<AOLocalQuickPlay>().AsSingle();
                }, true));
            }));
        }

        // The menu map of that faction; null if the faction has none.
        public string GetMapName(int factionIndex)
        {
            return _settings.Maps.Find(x => x.FactionIndex == factionIndex)?.MapName;
        }

        public string GetRandomMapName()
        {
            return _settings.Maps.Count == 0 ? null : _settings.Maps[UnityEngine.Random.Range(0, _settings.Maps.Count)].MapName;
        }

        // A local game reaches its lobby through the legacy local adventure operation, which binds the game to the lobby scene;
        // a hotseat game's lobby seats several humans on this machine.
        public void StartHotseat()
        {
            _sceneLoader.StartAsyncOperation(container =>
            {
                container.BindInterfacesAndSelfTo<SongsOfConquest.Client.Adventure.AsyncOperations.AOLocalAdventure>().AsSingle();
                container.Bind<SongsOfConquest.Common.NetworkLocation>().FromInstance(SongsOfConquest.Common.NetworkLocation.Hotseat);
            });
        }

        public void StartSkirmish()
        {
            ChangeScene(MainMenuSceneType.OtherTestsAndStuff);
        }

        public Async<bool> HostOnlineGame(HostOnlineGameSettings hostSettings)
        {
            _sceneLoader.StartAsyncOperation(container =>
            {
                container.BindInstance(hostSettings);
                container.BindInterfacesTo<AOHostOnlineGame>().AsSingle();
            });
            return Async<bool>.MakePrecompleted(true);
        }

        public void JoinOnlineAdventureGame(string joinCode)
        {
            _sceneLoader.StartAsyncOperation(container =>
            {
                container.BindInstance(new AOJoinGame.Settings { GameMode = Fennelia.Networking.GameMode.MultiPlayer, UniqueLobbyId = joinCode }).WhenInjectedInto<AOJoinGame>();
                container.BindInterfacesTo<AOJoinGame>().AsSingle();
            });
        }

        public void SetTitle(string title, bool useTypeWriter = true)
        {
            SetTitle(title, string.Empty, useTypeWriter);
        }

        public void SetTitle(string title, string subTitle, bool useTypeWriter = true)
        {
            _settings.TitleText.Text = title;
            _settings.SubTitleText.Text = subTitle;
        }

        public void SetBackgroundImage(Sprite sprite, bool doFadeIn = false)
        {
            _settings.BackgroundImage.Sprite = sprite;
            _settings.BackgroundImage.Active = sprite != null;
        }

        public void ClearBackgroundImage(bool doFadeOut = false)
        {
            SetBackgroundImage(null);
        }

        public void HideBackButton()
        {
            _settings.BackButton.Active = false;
        }

        public void HideOptionsButton()
        {
            _settings.OptionsButton.Active = false;
        }

        private void HandleOptionsClicked()
        {
            _menuSystemManager.Main?.ShowOptions();
        }

        private void HandleBackClicked()
        {
            ChangeScene(MainMenuSceneType.Menu, null, false);
        }
    }
}
