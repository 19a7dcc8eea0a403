/*
 * Keeps a stack of open menus for the client and routes every menu, popup, pause, options,
 * save/load, campaign restart and game-abandon request through it. The top of _menuStack is the
 * only visible menu: OpenMenu hides the current top and pushes the new one, and CloseMenu pops the
 * top and reveals the one below it. The pause-menu blocker is shown while any menu is pushed and
 * hidden once the stack empties. Each helper that opens a menu first attaches a completion
 * callback that calls CloseMenu, then pushes the menu with OpenMenu. Initialize must run after the
 * scene's Zenject contexts exist, because it collects the menus from their containers. A finished
 * scene load clears the stack.
 */
using Zenject;
using System;
using System.Linq;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using static SongsOfConquest.Client.Menu.MenuSystemManager;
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
    /// Acts as the popup host as well as the menu system, and registers itself with the manager as
    /// the main instance for its lifetime.
    /// </summary>
    public class MenuSystem : IMenuSystem, IPopup, IInitializable, IDisposable
    {
        ILocalizationHandler _localizationHandler = null;
        ISceneLoader _sceneLoader = null;
        IPopupMenu _popupMenu = null;
        IOptionsMenu _optionsMenu = null;
        IPauseMenu _pauseMenu = null;
        IBugReporterController _bugReporter = null;
        ILavaNetManager _lavanetManager = null;
        IPauseMenuUIBlocker _uiBlocker = null;
        ISaveLoadGameMenu _saveLoadGameMenu = null;
        IInputManager _inputManager = null!;
        ConfirmPopup _confirmPopup;
        ICodexMenu _codexMenu;
        IGamepadControlsMenu _gamepadControlsMenu;

        /// <summary>
        /// Filled once in Initialize from every scene context; OpenMenu looks menus up here by
        /// type, so a menu not found then can never be opened.
        /// </summary>
        List<IMenu> _allMenus = new();
        /// <summary>
        /// Top entry is the one shown and active; lower entries stay hidden but kept so CloseMenu
        /// can show them again in reverse order of opening.
        /// </summary>
        Stack<IMenu> _menuStack = new();
        IMenuSystemManager _manager = null;

        DiContainer _container;
        IGameSaver _gameSaver = null;
        IGameLoader _gameLoader = null;
        IBlockingSystemMessageMenu _blockingMenu;
        IQuitToDesktopPopup _quitToDesktopPopup;

        InputMode? _lastInputMode = null;
        /// <summary>
        /// True only while a quick load is awaited, so repeated quick-load presses are ignored
        /// until it finishes or fails.
        /// </summary>
        bool _quickloading = false;

        [Inject]
        public MenuSystem(IMenuSystemManager manager, ILocalizationHandler localizationHandler, ISceneLoader sceneLoader, IPopupMenu popupMenu, IOptionsMenu optionsMenu, IPauseMenu pauseMenu, ILavaNetManager lavanetManager, IBugReporterController bugReporter, IPauseMenuUIBlocker uiBlocker, ISaveLoadGameMenu saveLoadGameMenu, IInputManager inputManager, ConfirmPopup confirmPopup, ICodexMenu codexMenu, IGamepadControlsMenu gamepadControlsMenu, DiContainer container, IGameSaver gameSaver, IGameLoader gameLoader, IBlockingSystemMessageMenu blockingMenu, IQuitToDesktopPopup quitToDesktopPopup)
        {
            _localizationHandler = localizationHandler;
            _sceneLoader = sceneLoader;
            _popupMenu = popupMenu;
            _optionsMenu = optionsMenu;
            _pauseMenu = pauseMenu;
            _lavanetManager = lavanetManager;
            _bugReporter = bugReporter;
            _uiBlocker = uiBlocker;
            _saveLoadGameMenu = saveLoadGameMenu;
            _inputManager = inputManager;
            _confirmPopup = confirmPopup;
            _codexMenu = codexMenu;
            _gamepadControlsMenu = gamepadControlsMenu;
            _container = container;
            _gameSaver = gameSaver;
            _gameLoader = gameLoader;
            _blockingMenu = blockingMenu;
            _quitToDesktopPopup = quitToDesktopPopup;

            // No menu is on the stack yet, so the blocker starts hidden; OpenMenu shows it and
            // CloseMenu hides it again when the stack empties.
            _uiBlocker.HideBlocker();

            _manager = manager;
            // Registers this instance as the manager's main menu system; Dispose clears it only if
            // it is still this instance.
            _manager.Set(this);
            // Menus from the previous scene must not stay on the stack, so a finished scene load
            // empties it.
            _sceneLoader.OnSceneLoadCompleted += HandleSceneLoadCompleted;

            // Registered at InputLevel.Any, so the callbacks fire whatever input level is active;
            // each handler checks the scene and other conditions itself.
            _inputManager.AddInputCallback(InputLevel.Any, InputActions.Common.TogglePauseMenu, HandleShowPauseMenu);
            _inputManager.AddInputCallback(InputLevel.Any, InputActions.Adventure.QuickSave, HandleQuickSave);
            _inputManager.AddInputCallback(InputLevel.Any, InputActions.Adventure.QuickLoad, HandleQuickLoad);
        }

        /// <summary>
        /// Opens the pause menu only in the Adventure or Battle scene; in any other scene the key
        /// press is ignored.
        /// </summary>
        void HandleShowPauseMenu()
        {
            if (_sceneLoader.Current != SceneType.Adventure && _sceneLoader.Current != SceneType.Battle)
                return;

            ShowPause(true);
            // Suppresses the toggle binding for the rest of this frame, so the same press is not
            // read again once the pause menu is open.
            _inputManager.SquelchBoundButtonUntilEndOfFrame(InputActions.Common.TogglePauseMenu);
        }

        /// <summary>
        /// Quick save needs the Adventure scene, a non-gamepad input mode and a resolvable game
        /// mode; if any check fails the press does nothing.
        /// </summary>
        void HandleQuickSave()
        {
            if (_sceneLoader.Current != SceneType.Adventure || _inputManager.CurrentInputMode == InputMode.GamePad
                || !TryGetGameModeForCurrentGame(out AdventureGameMode gameMode))
                return;

            _gameSaver.QuickSave(gameMode);
        }

        /// <summary>
        /// Same checks as quick save, plus the _quickloading flag, so a second press during a
        /// running load is dropped.
        /// </summary>
        void HandleQuickLoad()
        {
            if (_sceneLoader.Current != SceneType.Adventure || _inputManager.CurrentInputMode == InputMode.GamePad
                || !TryGetGameModeForCurrentGame(out AdventureGameMode gameMode) || _quickloading)
                return;

            // Runs without being awaited; LoadSaveGameQuickly catches and logs its own exceptions.
            LoadSaveGameQuickly(gameMode).Forget();
        }

        /// <summary>
        /// Sets the guard before awaiting; the finally block clears it on both success and failure,
        /// and a failure is only logged with its message, never rethrown.
        /// </summary>
        async UniTask LoadSaveGameQuickly(AdventureGameMode gameMode)
        {
            _quickloading = true;
            try
            {
                await _gameLoader.QuickLoad(gameMode);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to quick load: " + e.Message);
            }
            finally
            {
                _quickloading = false;
            }
        }

        public ILocalizationHandler Localization => _localizationHandler;
        public ISceneLoader SceneLoader => _sceneLoader;

        /// <summary>
        /// The codex is not pushed on _menuStack, so IsOpen and CloseMenu do not see it; the caller
        /// gets the codex's own Async.
        /// </summary>
        public Async ShowCodex()
        {
            return _codexMenu.Show();
        }
        public void HideCodex()
        {
            _codexMenu.Hide();
        }

        /// <summary>
        /// Shown at InputLevel.Codex and, like the codex, kept off the menu stack.
        /// </summary>
        public void ShowGamepadControls()
        {
            _gamepadControlsMenu.Show(InputLevel.Codex);
        }

        /// <summary>
        /// The same owner object is passed to Show and to the matching Hide call on the blocking
        /// message menu.
        /// </summary>
        public void ShowBlockingMessage(object owner, string header, string message)
        {
            _blockingMenu.Show(owner, header, message);
        }
        public void HideBlockingMessage(object owner)
        {
            _blockingMenu.Hide(owner);
        }

        /// <summary>
        /// OnMenuOpen fires before the current menu is hidden in OpenMenu; OnMenuClosed fires at
        /// the start of every CloseMenu, even when the stack is empty.
        /// </summary>
        public Action OnMenuOpen { get; set; }
        public Action OnMenuClosed { get; set; }

        /// <summary>
        /// Deactivates every collected menu, then activates and pushes the one menu marked
        /// ShowOnStart; it gets no OnOpened call and the blocker stays hidden.
        /// </summary>
        public void Initialize()
        {
            _allMenus.AddRange(FindAllSceneMenus());

            IMenu showStartMenu = null;
            foreach (IMenu menu in _allMenus)
            {
                menu.Active = false;
                if (menu.ShowOnStart)
                {
                    // A second ShowOnStart menu is an error: with menus A then B both marked, the
                    // exception names B as the requester and A as the registered start menu.
                    if (showStartMenu is not null)
                        throw new InvalidOperationException("Menu: " + menu.GetType().Name + ", wants to show on start, but " + showStartMenu.GetType().Name + " is already registered as the start menu");

                    showStartMenu = menu;
                }
            }
            if (showStartMenu is not null)
            {
                showStartMenu.Active = true;
                _menuStack.Push(showStartMenu);
            }
        }

        /// <summary>
        /// Clears only the stack; the Active flags, the blocker and _allMenus are left as they are.
        /// </summary>
        private void HandleSceneLoadCompleted()
        {
            _menuStack.Clear();
        }

        /// <summary>
        /// Gathers menus from every loaded Zenject Context that has a container.
        /// </summary>
        private List<IMenu> FindAllSceneMenus()
        {
            List<IMenu> menus = new();

            foreach (var context in GameObject.FindObjectsOfType<Context>())
            {
                if (context.Container is not null)
                {
                    foreach (var m in context.Container.ResolveAll<IMenu>())
                    {
                        // The same menu instance can resolve from more than one context container,
                        // so instances already collected are skipped.
                        if (!menus.Contains(m))
                            menus.Add(m);
                    }
                }
            }

            return menus;
        }

        /// <summary>
        /// Opens the single menu of type T on top of the stack; SingleOrDefault throws if more than
        /// one collected menu matches T.
        /// </summary>
        public void OpenMenu<T>() where T : IMenu
        {
            IMenu specificMenu = _allMenus.SingleOrDefault(x => x is T);
            if (specificMenu is null)
                throw new InvalidOperationException("Trying to open menu: " + typeof(T).Name + ", but it was not found.");

            // A menu already on the stack, shown or hidden, is not pushed twice; the call logs and
            // returns without firing OnMenuOpen.
            if (_menuStack.Contains(specificMenu))
            {
                Debug.LogError($"Trying to open menu {specificMenu} which is already in the stack");
                return;
            }

            OnMenuOpen.SafeInvoke();

            // The previous top stays on the stack and is only hidden, so closing this menu later
            // brings it back.
            TryHideCurrentMenu();

            specificMenu.Active = true;
            specificMenu.OnOpened();
            _menuStack.Push(specificMenu);

            _uiBlocker.ShowBlocker();
        }

        /// <summary>
        /// Hides and pops the top menu, then reactivates the new top with OnOpened; with [Pause,
        /// Options] on the stack, Options is popped and Pause shown again.
        /// </summary>
        public void CloseMenu()
        {
            OnMenuClosed.SafeInvoke();

            if (TryHideCurrentMenu())
                _menuStack.Pop().Active = false;

            // A revealed menu gets OnOpened on each return to the top, not only when first opened.
            if (_menuStack.Count > 0)
            {
                var menu = _menuStack.Peek();
                menu.Active = true;
                menu.OnOpened();
            }
            else
                _uiBlocker.HideBlocker();
        }

        /// <summary>
        /// True only when the top menu is active and of type T; menus hidden lower in the stack
        /// never count as open.
        /// </summary>
        public bool IsOpen<T>() where T : IMenu
        {
            return _menuStack.Count > 0 && _menuStack.Peek().Active && _menuStack.Peek() is T;
        }

        public Async<bool> ShowConfirmPopup(string titleKey, string descriptionKey, Vector2 screenPosition,
            bool animateUp = true, InputLevel inputLevel = InputLevel.Popup)
        {
            return _confirmPopup.Show(titleKey, descriptionKey, screenPosition, animateUp, inputLevel);
        }

        /// <summary>
        /// Hides the top menu without popping it; CloseMenu pops afterwards, while OpenMenu keeps
        /// it on the stack.
        /// </summary>
        bool TryHideCurrentMenu()
        {
            if (_menuStack.Count > 0)
            {
                var menu = _menuStack.Peek();
                menu.Active = false;
                menu.OnClosed();

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The continuation closes the quit popup's stack entry first and quits only when the
        /// popup's response reports Success.
        /// </summary>
        public void QuitApplication()
        {
            _quitToDesktopPopup.Show().Then(x =>
            {
                CloseMenu();

                if (x.Success)
                {
                    Debug.Log("Quit Application");
                    Application.Quit();
                }
            });
            // Pushes the quit popup after the callback is attached, so the CloseMenu in that
            // callback removes this popup's entry.
            OpenMenu<IQuitToDesktopPopup>();
        }

        /// <summary>
        /// Returns the popup's Async to the caller after attaching a CloseMenu continuation, so the
        /// popup leaves the stack whatever button answers it.
        /// </summary>
        public virtual Async<AsyncResponse> ShowMessage(string header, string message, string button, int factionIndex = -1,
            int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null)
        {
            Async<AsyncResponse> resources = _popupMenu.ShowMessage(header, message, button, factionIndex, teamColorId, openSoundKey, closeSoundKey);

            resources.Then(x =>
            {
                CloseMenu();
            });

            OpenMenu<IPopupMenu>();
            return resources;
        }

        /// <summary>
        /// Same flow as ShowMessage with two buttons and optional troop references passed through
        /// to the popup menu.
        /// </summary>
        public virtual Async<AsyncResponse> AskQuestion(string header, string message, string positiveButton, string negativeButton,
            int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null, TroopReference[] troops = null)
        {
            Async<AsyncResponse> resources = _popupMenu.AskQuestion(header, message, positiveButton, negativeButton, factionIndex, teamColorId, openSoundKey, closeSoundKey, troops);

            resources.Then(x =>
            {
                CloseMenu();
            });

            OpenMenu<IPopupMenu>();
            return resources;
        }

        /// <summary>
        /// Same flow as ShowMessage with a text field; the prefilled text and content type are
        /// passed through unchanged.
        /// </summary>
        public virtual Async<AsyncResponse> AskForInput(string header, string message, string positiveButton,
            string negativeButton, string inputTextPrepopulate = null, InputFieldContentType inputType = InputFieldContentType.Standard,
            int factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null)
        {
            Async<AsyncResponse> resources = _popupMenu.AskForInput(header, message, positiveButton, negativeButton, inputTextPrepopulate, inputType,
                factionIndex, teamColorId, openSoundKey, closeSoundKey);

            resources.Then(x =>
            {
                CloseMenu();
            });

            OpenMenu<IPopupMenu>();
            return resources;
        }

        public void HidePause()
        {
            _pauseMenu.Hide();
        }
        /// <summary>
        /// Returns early if the pause menu is already the top menu, so a second toggle press does
        /// not stack it twice.
        /// </summary>
        public void ShowPause(bool animate = false)
        {
            if (_menuStack.Count > 0 && _menuStack.Peek() is IPauseMenu)
            {
                return;
            }

            // Most responses call CloseMenu first, so the pause entry is popped before the next
            // menu is pushed in its place.
            _pauseMenu.Open(_sceneLoader.Current, _lavanetManager.currentGame, animate).Wait(response =>
            {
                switch (response.Action)
                {
                    case PauseResponseAction.QuitToMainMenu:
                        CloseMenu();
                        AbandonGame(_lavanetManager.currentGame, SceneType.MainMenu);
                        break;
                    case PauseResponseAction.QuitToMapEditor:
                        CloseMenu();
                        AbandonGame(_lavanetManager.currentGame, SceneType.MapEditor);
                        break;
                    case PauseResponseAction.OpenOptions:
                        CloseMenu();
                        // Makes the options menu answer OpenPause when closed, so ShowOptions
                        // reopens the pause menu; ShowOptions resets the value to Close after each
                        // response.
                        _optionsMenu.ReturnResponse = OptionsResponse.OpenPause;
                        ShowOptions();
                        break;
                    case PauseResponseAction.OpenGamepadControls:
                        CloseMenu();
                        ShowGamepadControls();
                        break;
                    case PauseResponseAction.OpenTutorials:
                        CloseMenu();
                        ShowCodex();
                        break;
                    case PauseResponseAction.OpenSaveGameMenu:
                        CloseMenu();
                        if (TryGetGameModeForCurrentGame(out AdventureGameMode gameModeSave))
                            ShowSaveGame(gameModeSave);
                        break;
                    case PauseResponseAction.OpenLoadGameMenu:
                        CloseMenu();
                        if (TryGetGameModeForCurrentGame(out AdventureGameMode gameModeLoad))
                            ShowLoadGame(gameModeLoad);
                        break;
                    // Restart keeps the pause menu on the stack while confirming; if the game,
                    // client or context is missing, the callback returns and the pause menu stays
                    // open.
                    case PauseResponseAction.Restart:
                        if (_lavanetManager.currentGame is null || _lavanetManager.currentGame.client is null || _lavanetManager.currentGame.client.Context is null)
                        {
                            // we are not in a valid game atm, do nothing.
                            return;
                        }

                        // The popup appears at the pointer; with a gamepad it uses the clicked
                        // button's position, or the screen centre, e.g. (960, 540) on a 1920x1080
                        // screen.
                        Vector2 position = _inputManager.Screen.Primary.Position;
                        if (_inputManager.CurrentInputMode == InputMode.GamePad)
                        {
                            position = response.ClickedButton ? response.ClickedButton.Position : new Vector2(Screen.width, Screen.height) * 0.5f;
                        }

                        ShowConfirmPopup("Adventure/ConfirmPopup/DefaultHeader", "Adventure/Buttons/RestartMission/Confirm/Body", position).Wait(confirmation =>
                        {
                            // The confirm popup is not pushed on the stack, so this CloseMenu pops
                            // the pause menu whether or not the restart was confirmed.
                            CloseMenu();

                            if (confirmation)
                            {
                                RestartCampaignMission();
                            }
                        });
                        break;
                    case PauseResponseAction.QuitApplication:
                        CloseMenu();
                        QuitApplication();
                        break;
                    default:
                        CloseMenu();
                        break;
                }
            });

            OpenMenu<IPauseMenu>();
        }

        /// <summary>
        /// Reads the mode from the current game's client adventure facade; if any link in the chain
        /// is null it logs, sets SinglePlayer and returns false.
        /// </summary>
        public bool TryGetGameModeForCurrentGame(out AdventureGameMode gameMode)
        {
            IClientAdventureFacade facade = _lavanetManager.currentGame?.client?.Context?.GetInstance<IClientAdventureFacade>();

            if (facade is null)
            {
                Debug.LogError("Failed to get adventure game mode for loading/saving, could not retrieve client adventure facade");
                gameMode = AdventureGameMode.SinglePlayer;
                return false;
            }

            gameMode = facade.Level.StartInfo.Mode;
            return true;
        }

        public void ShowLoadGame(AdventureGameMode gameMode = AdventureGameMode.SinglePlayer)
        {
            ShowSaveLoad(SaveLoadGameMenu.Mode.Load, gameMode);
        }
        void ShowSaveGame(AdventureGameMode gameMode)
        {
            ShowSaveLoad(SaveLoadGameMenu.Mode.Save, gameMode);
        }

        /// <summary>
        /// Returns early when the save/load menu is already the top menu, so a repeated request
        /// opens nothing.
        /// </summary>
        void ShowSaveLoad(SaveLoadGameMenu.Mode mode, AdventureGameMode gameMode)
        {
            if (_menuStack.Count > 0 && _menuStack.Peek() is ISaveLoadGameMenu)
            {
                return;
            }

            // Whatever the save/load menu answers, the result is ignored and its stack entry is
            // closed.
            _saveLoadGameMenu.Open(mode, gameMode).Wait(CloseMenu);

            OpenMenu<ISaveLoadGameMenu>();
        }

        /// <summary>
        /// Starts a scene-loader async operation whose container gets an AOSyncAdventureState, its
        /// settings and the game data; the game mode is always bound as Multiplayer here.
        /// </summary>
        public void SyncAdventureState(bool isForceResync, bool isInBattle, IGame game, NetworkLocation networkLocation, MapSettings mapSettings, FactionTypes mainFaction)
        {
            SceneLoader.StartAsyncOperation(container =>
            {
                // The settings binding is limited to AOSyncAdventureState injections, so other
                // types in this container cannot receive it.
                container.Bind<AOSyncAdventureState.Settings>().FromInstance(new AOSyncAdventureState.Settings() { ForceResync = isForceResync, ShouldContinueWithBattleSync = isInBattle }).AsSingle().WhenInjectedInto<AOSyncAdventureState>();
                container.BindInterfacesAndSelfTo<AOSyncAdventureState>().AsSingle();
                container.Bind<GameMode>().FromInstance(GameMode.Multiplayer).AsSingle();
                container.Bind<IGame>().FromInstance(game).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(networkLocation).AsSingle();
                container.Bind<MapSettings>().FromInstance(mapSettings).AsSingle();
                container.Bind<FactionTypes>().FromInstance(mainFaction).AsSingle();
            }, true);
        }

        /// <summary>
        /// Like SyncAdventureState but for AOSyncBattleState, with the caller's game mode bound
        /// instead of a fixed Multiplayer.
        /// </summary>
        public void SyncBattleState(bool isForceResync, IGame game, NetworkLocation networkLocation, GameMode gameMode)
        {
            SceneLoader.StartAsyncOperation(container =>
            {
                container.Bind<AOSyncBattleState.Settings>().FromInstance(new AOSyncBattleState.Settings() { ForceResync = isForceResync }).AsSingle().WhenInjectedInto<AOSyncBattleState>();
                container.BindInterfacesAndSelfTo<AOSyncBattleState>().AsSingle();
                container.Bind<GameMode>().FromInstance(gameMode).AsSingle();
                container.Bind<IGame>().FromInstance(game).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(networkLocation).AsSingle();
            }, true);
        }

        /// <summary>
        /// Rebuilds the current campaign level from its start info and the stored campaign state,
        /// then abandons the running game and starts the level anew in one async operation.
        /// </summary>
        public void RestartCampaignMission()
        {
            IGame game = _lavanetManager.currentGame;
            if (game is null)
            {
                Debug.LogError("Failed to restart campaign mission, currentGame is null");
                return;
            }

            // IsCampaignValid itself leaves the game or shows an error message when it returns
            // false, so this method only returns.
            if (!IsCampaignValid())
            {
                return;
            }

            IClientAdventureFacade clientAdventureFacade = game.client.Context.GetInstance<IClientAdventureFacade>();
            ICampaignStateHandler campaignStateHandler = _container.Resolve<ICampaignStateHandler>();
            ICampaignManifest campaignManifest = _container.Resolve<ICampaignManifest>();
            if (clientAdventureFacade is null || campaignManifest is null || campaignStateHandler is null)
            {
                Debug.LogError("Failed to restart campaign mission, could not get all necessary injects from clientContext");
                return;
            }

            string campaignIdentifier = clientAdventureFacade.Level.StartInfo.Campaign.CampaignIdentifier;
            string levelIdentifier = clientAdventureFacade.Level.StartInfo.Campaign.CampaignLevelIdentifier;
            CampaignDifficulty difficulty = clientAdventureFacade.Level.StartInfo.Campaign.CampaignDifficulty;

            ICampaignDefinition campaignDefinition = campaignManifest.GetCampaign(campaignIdentifier);
            // Single throws unless exactly one map of the campaign has the current level
            // identifier.
            ICampaignMapDefinition level = campaignDefinition.Maps.Single(x => x.Identifier == levelIdentifier);
            // The map provider data uses the difficulty from the current start info, while the new
            // LevelStartInfo below takes its difficulty from the stored campaign state.
            MapProviderData mapProviderData = campaignDefinition.GetProviderData(level, difficulty);

            campaignStateHandler.Get(campaignIdentifier).Wait(campaignState =>
            {
                // A missing state is reported by IsCampaignValid, which also leaves the game.
                if (campaignState is null)
                {
                    Debug.LogError("Failed to restart campaign mission, campaign state is null");
                    return;
                }

                // The bound Action<DiContainer> is handed to the abandon-and-start operation,
                // which uses it to fill the container of the new campaign game.
                SceneLoader.StartAsyncOperation(x =>
                {
                    x.BindInterfacesAndSelfTo<AOAbandonAndStartOperation>().AsSingle();
                    x.Bind<IGame>().FromInstance(game).AsSingle();
                    x.Bind<Action<DiContainer>>().FromInstance(newContainer =>
                    {
                        newContainer.BindInstance(mapProviderData);
                        newContainer.BindInstance(LevelType.Campaign);
                        newContainer.BindInstance<LevelStartInfo>(new LevelStartInfo()
                        {
                            Mode = AdventureGameMode.Campaign,
                            Campaign = new CampaignStartInfo()
                            {
                                CampaignIdentifier = campaignIdentifier,
                                CampaignLevelIdentifier = levelIdentifier,
                                CampaignDifficulty = campaignState.Difficulty,
                                TransferredCommanders = campaignState.GetLevel(level).TransferredCommanders,
                                TransferredVariables = campaignState.GetLevel(level).TransferredVariables,
                                TransferredWallets = campaignState.GetLevel(level).TransferredWallets,
                            },
                            AppVersion = Application.version,
                            MapProviderData = mapProviderData
                        });
                        newContainer.BindInterfacesAndSelfTo<SongsOfConquest.Common.Adventure.Lobby.AOCampaignGame>().AsSingle();
                    });
                }, true);
            });
        }

        /// <summary>
        /// Checks that the current game's campaign exists and, in Campaign mode, that its stored
        /// state exists; each failure also leads the player out of the game.
        /// </summary>
        public bool IsCampaignValid()
        {
            IGame game = _lavanetManager.currentGame;
            if (game is null)
            {
                Debug.LogError("Failed validate campaign, currentGame is null");
                // With no game running there is nothing to abandon, so the main menu loads
                // directly without a loading screen.
                _sceneLoader.Load(SceneType.MainMenu, SceneLoaderOptions.NoLoadingScreen);
                return false;
            }
            IClientAdventureFacade clientAdventureFacade = game.client.Context.GetInstance<IClientAdventureFacade>();
            ICampaignManifest campaignManifest = _container.Resolve<ICampaignManifest>();
            ICampaignStateHandler campaignStateHandler = _container.Resolve<ICampaignStateHandler>();

            if (clientAdventureFacade is null || campaignManifest is null || campaignStateHandler is null)
            {
                Debug.LogError("Failed validate campaign, could not get all necessary injects from clientContext");
                // A missing facade or campaign service abandons the running game and returns to
                // the title screen.
                AbandonGame(game, MainMenuSceneType.Title);
                return false;
            }

            string campaignIdentifier = clientAdventureFacade.Level.StartInfo.Campaign.CampaignIdentifier;
            ICampaignDefinition campaignDefinition = campaignManifest.GetCampaign(campaignIdentifier);

            LevelStartInfo levelStartInfo = clientAdventureFacade.Level.StartInfo;
            string identifier = levelStartInfo.Campaign.CampaignIdentifier;

            if (campaignDefinition is null)
            {
                // An unknown campaign shows an error popup; after it is dismissed the game is
                // abandoned, or the main menu loaded if no game remains.
                ShowMessage(_localizationHandler.GetText("Adventure/CampaignError/Title"),
                    _localizationHandler.GetText("Adventure/CampaignError/Description", identifier),
                    _localizationHandler.GetText("Adventure/CampaignError/Leave")).Wait(response =>
                    {
                        if (_lavanetManager.currentGame is not null)
                            AbandonGame(_lavanetManager.currentGame, MainMenuSceneType.Title);
                        else
                            _sceneLoader.Load(SceneType.MainMenu, SceneLoaderOptions.NoLoadingScreen);
                    });
                return false;
            }

            // isValid is set inside the Wait callback, so the returned value reflects the state
            // check only if that callback has run before the return.
            bool isValid = true;
            // Only Campaign-mode games check stored campaign state; other modes pass once the
            // campaign definition is found.
            if (levelStartInfo.Mode == AdventureGameMode.Campaign)
            {
                campaignStateHandler.Get(identifier, true).Wait(campaignState =>
                {
                    if (campaignState is null)
                    {
                        ShowMessage(_localizationHandler.GetText("Adventure/CampaignError/Title"),
                            _localizationHandler.GetText("Adventure/CampaignError/Description", identifier),
                            _localizationHandler.GetText("Adventure/CampaignError/Leave")).Wait(response =>
                            {
                                if (_lavanetManager.currentGame is not null)
                                    AbandonGame(_lavanetManager.currentGame, MainMenuSceneType.Title);
                                else
                                    _sceneLoader.Load(SceneType.MainMenu, SceneLoaderOptions.NoLoadingScreen);
                            });

                        isValid = false;
                    }
                });
            }

            return isValid;
        }

        public void CloseOptions()
        {
            _optionsMenu.Close();
        }
        /// <summary>
        /// Returns early if options is already the top menu; otherwise attaches the response
        /// handling and then pushes the options menu.
        /// </summary>
        public void ShowOptions()
        {
            if (_menuStack.Count > 0 && _menuStack.Peek() is IOptionsMenu)
            {
                return;
            }

            _optionsMenu.Open().Wait(response =>
            {
                switch (response)
                {
                    // The options entry is not closed here; AbandonGame leads to a scene load, and
                    // the scene-load handler clears the stack.
                    case OptionsResponse.ExitToMenu:
                        AbandonGame(_lavanetManager.currentGame, SceneType.MainMenu);
                        break;
                    case OptionsResponse.QuitApplication:
                        // The quit popup is pushed over the still-open options entry.
                        QuitApplication();
                        break;
                    case OptionsResponse.OpenPause:
                        CloseMenu();
                        ShowPause();
                        break;
                    default:
                        CloseMenu();
                        break;
                }

                // Runs after every response, so a return-to-pause request made from the pause menu
                // applies to one options session only.
                _optionsMenu.ReturnResponse = OptionsResponse.Close;
            });

            OpenMenu<IOptionsMenu>();
        }

        /// <summary>
        /// With no game, loads the next main-menu screen without a loading screen; otherwise starts
        /// MainMenuAOAbandonGame with the game and target bound.
        /// </summary>
        public void AbandonGame(IGame game, MainMenuSceneType nextScene, Action<DiContainer> extraBindings = null)
        {
            if (game is null)
            {
                SceneLoader.Load(nextScene, new SceneLoaderOptions() { UseLoadingScreen = false }, x =>
                {
                    // Extra bindings are bound as an Action<DiContainer> only when given, in both
                    // the direct load and the abandon operation.
                    if (extraBindings is not null)
                        x.Bind<Action<DiContainer>>().FromInstance(extraBindings).AsSingle();
                });
                return;
            }

            SceneLoader.StartAsyncOperation(x =>
            {
                x.Bind<IGame>().FromInstance(game).AsSingle();
                x.Bind<MainMenuSceneType>().FromInstance(nextScene).AsSingle();

                if (extraBindings is not null)
                    x.Bind<Action<DiContainer>>().FromInstance(extraBindings).AsSingle();

                x.BindInterfacesAndSelfTo<MainMenuAOAbandonGame>().AsSingle();
            }, true);
        }

        /// <summary>
        /// Same flow as the MainMenuSceneType overload but targets a SceneType and runs
        /// AOAbandonGame.
        /// </summary>
        public void AbandonGame(IGame game, SceneType nextScene, Action<DiContainer> extraBindings = null)
        {
            if (game is null)
            {
                SceneLoader.Load(nextScene, new SceneLoaderOptions() { UseLoadingScreen = false }, x =>
                {
                    if (extraBindings is not null)
                        x.Bind<Action<DiContainer>>().FromInstance(extraBindings).AsSingle();
                });
                return;
            }

            SceneLoader.StartAsyncOperation(x =>
            {
                x.Bind<IGame>().FromInstance(game).AsSingle();
                x.Bind<SceneType>().FromInstance(nextScene).AsSingle();

                if (extraBindings is not null)
                    x.Bind<Action<DiContainer>>().FromInstance(extraBindings).AsSingle();

                x.BindInterfacesAndSelfTo<AOAbandonGame>().AsSingle();
            }, true);
        }


        /// <summary>
        /// The bug reporter's result is ignored; its stack entry is closed whenever its Async
        /// completes.
        /// </summary>
        public void ShowBugReporter(bool wasAutomatic)
        {
            _bugReporter.Open(wasAutomatic).Wait(CloseMenu);

            OpenMenu<IBugReporterController>();
        }

        /// <summary>
        /// Deactivates the popup menu, drops input and scene-load subscriptions, and unregisters
        /// from the manager only when still its main instance.
        /// </summary>
        public void Dispose()
        {
            _popupMenu.Active = false;

            _inputManager?.Unregister(this);
            _sceneLoader.OnSceneLoadCompleted -= HandleSceneLoadCompleted;

            // Another menu system may have registered itself since, and it must not be cleared.
            if (_manager.Main == this)
                _manager.Set((IMenuSystem)null);

            _manager = null;
        }
    }
}
