/*
 * Open answers any pending request, stores the mode and the adventure game mode, sets the
 * mode-dependent controls and starts listing saves without waiting. In Save mode the save button
 * saves under the typed name and then completes. In Load mode an entry completes first and then
 * loads. While this client hosts an online game, loading reads the save data and hosts a new lobby
 * for it instead. Complete is the single exit, and the input callback lives from OnOpened until
 * OnClosed or hiding.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Lists the saves of one adventure game mode. In Save mode the player types a name (or picks
    /// a save to overwrite) and saves under it; in Load mode picking a save closes the menu and
    /// loads it. Open completes when the menu is done, by either route or by closing it.
    /// </summary>
    public class SaveLoadGameMenu : ISaveLoadGameMenu, IInitializable, IDisposable
    {
        public enum Mode
        {
            Save,
            Load,
        }

        [Serializable]
        public class Settings
        {
            public UITransform ContainerTransform;
            public UITextMesh TitleText;
            public UITransform EntryParent;
            public UIButton EntryPrefab;
            public UITextMeshInputField NameInputField;
            public UIButton SaveButton;
            public UIButton CloseButton;
        }

        private readonly Settings _settings;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly IInputManager _inputManager;
        private readonly IGameSaver _gameSaver;
        private readonly IGameLoader _gameLoader;
        /// <summary>
        /// Refilled by the loader each time the list is shown, after being cleared.
        /// </summary>
        private readonly List<LoadGameDefinition> _saves = new();
        private Mode _mode;
        private AdventureGameMode _gameMode;
        private Async _async;
        /// <summary>
        /// Field-injected, so set after the constructor runs; used only when loading.
        /// </summary>
        [Inject] private Fennelia.Networking.ILavaNetManager _lavaNet;
        [Inject] private IMenuSystemManager _menuSystemManager;

        public SaveLoadGameMenu(Settings settings, ILocalizationHandler localizationHandler, IInputManager inputManager, IGameSaver gameSaver, IGameLoader gameLoader)
        {
            _settings = settings;
            _localizationHandler = localizationHandler;
            _inputManager = inputManager;
            _gameSaver = gameSaver;
            _gameLoader = gameLoader;
        }

        public bool ShowOnStart => false;

        public bool Active
        {
            get => _settings.ContainerTransform.Active;
            set
            {
                _settings.ContainerTransform.Active = value;
                // Hiding also drops this menu's input callbacks.
                if (!value)
                {
                    _inputManager.Unregister(this);
                }
            }
        }

        public void Initialize()
        {
            // The template entry stays hidden; each listed save activates its own copy.
            _settings.EntryPrefab.Active = false;
            _settings.SaveButton.OnClicked += HandleSaveClicked;
            // Closing completes the request without saving or loading.
            _settings.CloseButton.OnClicked += Complete;
            Active = false;
        }

        public void Dispose()
        {
            _settings.SaveButton.OnClicked -= HandleSaveClicked;
            _settings.CloseButton.OnClicked -= Complete;
            _inputManager.Unregister(this);
        }

        public Async Open(Mode mode, AdventureGameMode gameMode)
        {
            // A new request finishes a still open one, so its caller pops it.
            Complete();
            _async = new Async();
            _mode = mode;
            _gameMode = gameMode;

            _settings.TitleText.Text = _localizationHandler.GetText(mode == Mode.Save ? "SaveLoad/SaveTitle" : "SaveLoad/LoadTitle");
            _settings.NameInputField.Active = mode == Mode.Save;
            // The name field starts empty on every opening.
            _settings.NameInputField.InputFieldValue = string.Empty;
            _settings.SaveButton.Active = mode == Mode.Save;
            _settings.SaveButton.Text = _localizationHandler.GetText("SaveLoad/Save");
            _settings.CloseButton.Text = _localizationHandler.GetText("SaveLoad/Close");
            // Runs without being awaited, so Open returns before the saves are listed.
            ShowSaves().Forget();
            return _async;
        }

        public void OnOpened()
        {
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.ExitMenu, Complete);
        }

        public void OnClosed()
        {
            _inputManager.Unregister(this);
        }

        private async UniTask ShowSaves()
        {
            // Old entries are removed first, so a reopened menu does not repeat saves.
            _settings.EntryParent.DestroyAllChildren();
            _saves.Clear();
            await _gameLoader.ListAll(_gameMode, _saves);
            foreach (LoadGameDefinition save in _saves)
            {
                UIButton entry = UnityEngine.Object.Instantiate(_settings.EntryPrefab, _settings.EntryParent.MonoTransform);
                entry.Active = true;
                entry.Text = save.Name;
                // Each lambda captures its own save, because a foreach variable is fresh on every
                // iteration.
                entry.OnClicked += () => HandleSaveEntryClicked(save);
            }
        }

        private void HandleSaveEntryClicked(LoadGameDefinition save)
        {
            // In Save mode, choosing an entry only copies its name into the field, ready to save
            // over it.
            if (_mode == Mode.Save)
            {
                _settings.NameInputField.InputFieldValue = save.Name;
                return;
            }
            // The request completes before loading starts, so the caller is answered while the
            // load runs on.
            Complete();
            Load(save).Forget();
        }

        private void HandleSaveClicked()
        {
            string name = _settings.NameInputField.InputFieldValue;
            // Nothing is saved when no request is open or the name is blank; for example, "   " is
            // refused and " Keep " saves as "Keep".
            if (_async == null || string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // The request completes only after the save has finished.
            _gameSaver.SaveAs(_gameMode, name.Trim()).Wait(Complete);
        }

        // A save loaded while this client hosts an online game is hosted anew: the loaded game's lobby opens, where its players take their teams again.
        private async UniTask Load(LoadGameDefinition save)
        {
            try
            {
                Fennelia.Networking.IGame game = _lavaNet.currentGame;
                // Only an online game that this client hosts takes this route; every other case
                // loads directly.
                if (game != null && game.isOnline && game.isHosting)
                {
                    var (metadata, state) = await _gameLoader.LoadSaveData(save);
                    Online.AOHostOnlineGame.HostGame(_menuSystemManager.Main, game, new Online.HostOnlineGameSettings { Type = Online.HostOnlineGameType.LoadedGame, LoadedState = state, LoadedMetadata = metadata });
                    return;
                }
                await _gameLoader.Load(save);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown; by this point the menu has already
                // completed its request.
                Debug.LogError("Failed to load " + save.Name + ": " + e.Message);
            }
        }

        // The async is cleared before it completes, so a second click finds nothing pending.
        private void Complete()
        {
            if (_async == null)
            {
                return;
            }
            Async pending = _async;
            _async = null;
            pending.Complete();
        }
    }
}
