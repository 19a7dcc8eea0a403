/*
 * Shows one text line per non-neutral team, each cloned from a hidden prefab. A localized template
 * is filled with the player's name, battles won and lost, the summed army value of the team's
 * commanders, and gold. ShowMenu rebuilds the lines, shows the container and returns an Async that
 * the close button completes. A ShowMenu call while one is still pending reuses the same Async.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    // The end-of-game statistics screen opened from the victory/defeat screen, a line of each team's stats; it stays until closed.
    public class PostAdventureStatsMenu : IPostAdventureStatsMenu, IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UITransform Container;
            public UIButton CloseButton;
            public UITextMesh TeamEntryPrefab;
        }

        private readonly Settings _settings;
        private readonly IClientAdventureFacade _adventureFacade;
        private readonly IPlatformNameManager _platformNameManager;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly List<UITextMesh> _entries = new List<UITextMesh>();
        private Async _async;

        public PostAdventureStatsMenu(Settings settings, IClientAdventureFacade adventureFacade, IPlatformNameManager platformNameManager, ILocalizationHandler localizationHandler)
        {
            _settings = settings;
            _adventureFacade = adventureFacade;
            _platformNameManager = platformNameManager;
            _localizationHandler = localizationHandler;
        }

        public bool Active
        {
            get => _settings.Container.Active;
            set => _settings.Container.Active = value;
        }

        public bool ShowOnStart => false;

        public void Initialize()
        {
            _settings.CloseButton.OnClicked += HandleCloseClicked;
            // The template is hidden so it never shows itself; each copy is activated on its own.
            _settings.TeamEntryPrefab.Active = false;
            Active = false;
        }

        public void Dispose()
        {
            _settings.CloseButton.OnClicked -= HandleCloseClicked;
        }

        public void OnOpened()
        {
        }

        public void OnClosed()
        {
        }

        public Async ShowMenu()
        {
            // A still-pending Async is kept, so callers of both the earlier and the later ShowMenu
            // are answered by the same close.
            _async = _async != null && !_async.IsCompleted ? _async : new Async();
            // Old lines are destroyed first, so reopening never shows a team twice.
            _entries.ForEach(x => UnityEngine.Object.Destroy(x.gameObject));
            _entries.Clear();
            foreach (var team in _adventureFacade.Teams.All.Where(x => !x.GetIsNeutral()))
            {
                UITextMesh entry = UnityEngine.Object.Instantiate(_settings.TeamEntryPrefab, _settings.Container.MonoTransform);
                entry.Active = true;
                // Army value is summed over the team's commanders; for example, commanders worth
                // 300 and 450 give 750.
                entry.Text = _localizationHandler.GetText("Adventure/PostAdventureStatsMenu/TeamStats", _platformNameManager.GetName(team), team.Statistics.BattlesWon,
                    team.Statistics.BattlesLost, _adventureFacade.Commanders.GetForTeam(team.Id).Sum(x => _adventureFacade.Commanders.GetArmyValue(x.Id)), team.Resources.GetResource(ResourceType.Gold).Amount);
                _entries.Add(entry);
            }
            Active = true;
            return _async;
        }

        private void HandleCloseClicked()
        {
            // The container hides before the waiting caller is answered.
            Active = false;
            _async?.Complete();
        }
    }
}
