/*
 * Lists the human teams of the current adventure as entries spawned from a prefab. Open shows the
 * root, rebuilds the entries and returns an Async. Close hides the root, destroys the entries and
 * completes that Async if it is still pending. The facade and game are optional; without a facade
 * or prefab the panel opens empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    // The panel of the players in an online game: one entry per human team, open until closed.
    public class OnlineClientMenu : IOnlineClientMenu, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public GameObject Root;
            public OnlineClientMenuEntry EntryPrefab;
            public Transform EntryParent;
            public UIButton CloseButton;
        }

        private readonly Settings _settings;
        private readonly DiContainer _container;
        private readonly IClientAdventureFacade _facade;
        private readonly IGame _game;
        private readonly List<OnlineClientMenuEntry> _entries = new List<OnlineClientMenuEntry>();
        private Async _async;

        public OnlineClientMenu(Settings settings, DiContainer container, [InjectOptional] IClientAdventureFacade facade, [InjectOptional] IGame game)
        {
            _settings = settings;
            _container = container;
            _facade = facade;
            _game = game;
            // The close button is optional.
            if (_settings.CloseButton != null)
            {
                _settings.CloseButton.OnClicked += Close;
            }
        }

        public IReadOnlyList<OnlineClientMenuEntry> Entries => _entries;

        public Async Open()
        {
            _async = new Async();
            _settings.Root?.SetActive(true);
            // Every Open starts from scratch, destroying the previous entries before creating new
            // ones.
            Clear();
            if (_facade != null && _settings.EntryPrefab != null)
            {
                foreach (ITeamState team in _facade.Teams.All.Where(team => team.IsHumanPlayer()))
                {
                    // Entries are created through the container so their injected fields are
                    // filled.
                    OnlineClientMenuEntry entry = _container.InstantiatePrefab(_settings.EntryPrefab.gameObject, _settings.EntryParent)
                        .GetComponent<OnlineClientMenuEntry>();
                    // Passes whether any client is in the team, whether this game is hosting
                    // (false with no game), a default value, and the team's partnership.
                    entry.Initialize(team, _facade.Teams.GetClientsInTeam(team.Id).Length > 0, _game != null && _game.isHosting, default, _facade.Teams.GetPartnershipByTeamId(team.Id));
                    _entries.Add(entry);
                }
            }

            return _async;
        }

        public void Close()
        {
            _settings.Root?.SetActive(false);
            Clear();
            // Completed at most once: a second Close, or a Close before any Open, does nothing
            // here.
            if (_async != null && !_async.IsCompleted)
            {
                _async.Complete();
            }
        }

        public void Dispose()
        {
            Clear();
        }

        private void Clear()
        {
            // Entries already destroyed by Unity compare equal to null and are skipped, so the
            // list is still cleared safely.
            foreach (OnlineClientMenuEntry entry in _entries.Where(entry => entry != null))
            {
                UnityEngine.Object.Destroy(entry.gameObject);
            }

            _entries.Clear();
        }
    }
}
