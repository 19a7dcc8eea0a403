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
    // on refresh; double-clicking an entry joins that game.
    public class GameListMenu : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public GameListEntry EntryPrefab;
            public Transform EntryParent;
            public UIButton RefreshButton;
        }

        private readonly Settings _settings;
        private readonly DiContainer _container;
        private readonly ILocalizationHandler _localization;
        private readonly ILavaNetManager _lavaNet;
        private readonly ISceneLoader _sceneLoader;
        private readonly List<GameListEntry> _entries = new List<GameListEntry>();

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
            OnJoinRequested += Join;
            Refresh();
        }

        private void Refresh()
        {
            _lavaNet.GetGameList().Wait(response => SetGames(response.value ?? new INetworkGameInfo[0]));
        }

        private void Join(string gameId)
        {
            _sceneLoader.StartAsyncOperation(container =>
            {
                container.BindInstance(new AOJoinGame.Settings { GameMode = GameMode.MultiPlayer, UniqueLobbyId = gameId }).WhenInjectedInto<AOJoinGame>();
                container.BindInterfacesTo<AOJoinGame>().AsSingle();
            });
        }

        public void Dispose()
        {
            Clear();
        }

        public void SetGames(IEnumerable<INetworkGameInfo> games)
        {
            Clear();
            if (_settings.EntryPrefab == null)
            {
                return;
            }

            foreach (INetworkGameInfo game in games)
            {
                GameListEntry entry = _container.InstantiatePrefab(_settings.EntryPrefab.gameObject, _settings.EntryParent).GetComponent<GameListEntry>();
                entry.Refresh(game, _localization);
                entry.OnDoubleClicked = gameId => OnJoinRequested?.Invoke(gameId);
                _entries.Add(entry);
            }
        }

        private void Clear()
        {
            foreach (GameListEntry entry in _entries)
            {
                if (entry != null)
                {
                    UnityEngine.Object.Destroy(entry.gameObject);
                }
            }

            _entries.Clear();
        }
    }
}
