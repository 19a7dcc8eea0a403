/*
 * Settings supplies the scene's buttons and entry prefab. Initialize connects the handlers and
 * fetches the list once, and Dispose disconnects them and destroys the entries. The fetched list
 * flows from the network manager's GetGameList into SetGames, which rebuilds one injected entry
 * per game. A single click only stores the game id, while double-click, Join and join by code all
 * go to the current main-menu manager, and nothing happens when there is none. Quick join instead
 * starts a scene load whose container binds multiplayer mode and AOQuickJoinGame.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu
{
    // The list of online games to join: one entry per game the lobby server lists, fetched again
    // on refresh; double-clicking an entry, or picking it and Join, joins that game. Quick join,
    // hosting a new game and joining by a game's code start from here too.
    public class GameListMenu : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public GameListEntry EntryPrefab;
            public Transform EntryParent;
            public UIButton RefreshButton;
            public UIButton JoinButton;
            public UIButton QuickJoinButton;
            public UIButton HostButton;
            public UIInputField JoinCodeInputField;
            public UIButton JoinCodeButton;
        }

        private readonly Settings _settings;
        private readonly DiContainer _container;
        private readonly ILocalizationHandler _localization;
        private readonly ILavaNetManager _lavaNet;
        private readonly ISceneLoader _sceneLoader;
        private readonly List<GameListEntry> _entries = new List<GameListEntry>();
        /// <summary>
        /// Field injection fills this after construction, so only the handlers that run later use
        /// it.
        /// </summary>
        [Inject] private Client.Menu.Main.MainMenuManagerContainer _mainMenuManagerContainer;
        /// <summary>
        /// Null until an entry is clicked, so Join does nothing before then.
        /// </summary>
        private string _selectedGameId;

        public event Action<string> OnJoinRequested;

        public GameListMenu(Settings settings, DiContainer container, ILocalizationHandler localization, ILavaNetManager lavaNet, ISceneLoader sceneLoader)
        {
            _settings = settings;
            _container = container;
            _localization = localization;
            _lavaNet = lavaNet;
            _sceneLoader = sceneLoader;
        }

        public IReadOnlyList<GameListEntry> Entries => _entries;

        public void Initialize()
        {
            _settings.RefreshButton.OnClicked += Refresh;
            _settings.JoinButton.OnClicked += JoinSelected;
            _settings.QuickJoinButton.OnClicked += QuickJoin;
            _settings.HostButton.OnClicked += Host;
            _settings.JoinCodeButton.OnClicked += JoinByCode;
            // A double-click on an entry raises OnJoinRequested, and this subscription turns it
            // into Join. Other subscribers get the same game id.
            OnJoinRequested += Join;
            Refresh();
        }

        private void JoinSelected()
        {
            if (_selectedGameId != null)
            {
                Join(_selectedGameId);
            }
        }

        /// <summary>
        /// The typed text is passed on as the game id, unchanged.
        /// </summary>
        private void JoinByCode() => Join(_settings.JoinCodeInputField.InputFieldValue);

        private void QuickJoin()
        {
            // The loader calls back with the container for the load, so these bindings exist only
            // in that operation.
            _sceneLoader.StartAsyncOperation(container =>
            {
                container.BindInstance(GameMode.MultiPlayer).AsSingle();
                container.BindInterfacesTo<AOQuickJoinGame>().AsSingle();
            });
        }

        private void Host()
        {
            _mainMenuManagerContainer.CurrentManager?.HostOnlineGame(new HostOnlineGameSettings { Type = HostOnlineGameType.New, GameMode = GameMode.MultiPlayer });
        }

        private void Refresh()
        {
            // A null value from the server is treated as an empty list, which still clears the
            // entries shown before.
            _lavaNet.GetGameList().Wait(response => SetGames(response.value ?? new INetworkGameInfo[0]));
        }

        private void Join(string gameId)
        {
            _mainMenuManagerContainer.CurrentManager?.JoinOnlineAdventureGame(gameId);
        }

        public void Dispose()
        {
            _settings.RefreshButton.OnClicked -= Refresh;
            _settings.JoinButton.OnClicked -= JoinSelected;
            _settings.QuickJoinButton.OnClicked -= QuickJoin;
            _settings.HostButton.OnClicked -= Host;
            _settings.JoinCodeButton.OnClicked -= JoinByCode;
            Clear();
        }

        public void SetGames(IEnumerable<INetworkGameInfo> games)
        {
            // Old entries are always removed first, so a missing prefab leaves the list empty.
            Clear();
            if (_settings.EntryPrefab == null)
            {
                return;
            }

            foreach (INetworkGameInfo game in games)
            {
                // The entry is created through the container so that its injected fields are
                // filled.
                GameListEntry entry = _container.InstantiatePrefab(_settings.EntryPrefab.gameObject, _settings.EntryParent).GetComponent<GameListEntry>();
                entry.Refresh(game, _localization);
                entry.OnDoubleClicked = gameId => OnJoinRequested?.Invoke(gameId);
                // The two discarded arguments are ignored, and only the game id is kept as the
                // selection.
                entry.OnClickedEntry = (_, gameId, _) => _selectedGameId = gameId;
                _entries.Add(entry);
            }
        }

        private void Clear()
        {
            foreach (GameListEntry entry in _entries)
            {
                // Entries Unity has already destroyed compare equal to null and are skipped.
                if (entry != null)
                {
                    UnityEngine.Object.Destroy(entry.gameObject);
                }
            }

            _entries.Clear();
        }
    }
}
