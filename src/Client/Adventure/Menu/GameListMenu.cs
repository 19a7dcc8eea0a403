using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu
{
    // The list of online games to join: one entry per game the list is given; double-clicking
    // an entry asks to join that game.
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
        private readonly List<GameListEntry> _entries = new List<GameListEntry>();

        public event Action<string> OnJoinRequested;

        public GameListMenu(Settings settings, DiContainer container, ILocalizationHandler localization)
        {
            _settings = settings;
            _container = container;
            _localization = localization;
        }

        public IReadOnlyList<GameListEntry> Entries => _entries;

        public void Initialize()
        {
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
