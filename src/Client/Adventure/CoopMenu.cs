/*
 * Shows a panel that lets the current team send fixed amounts of six resources to each other team
 * in its partnership. The amounts are read from game config once, at injection. Show records the
 * sending team and rebuilds one pooled row per partner. It rechecks affordability then, and again
 * whenever a resource update arrives for that team. A click on a row's resource button sends a
 * request through the command processor and plays a matching sound. Hide, or a click on the
 * blocker, deactivates the panel and completes the Async that Show returned, so a caller can wait
 * for the menu to close.
 */
using System;
using Fennelia.GameConfig;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.Adventure
{
    public class CoopMenu : MonoBehaviour, ICoopMenu
    {
        /// <summary>
        /// Template row. Initialize hides it, and the pool spawns copies under the same parent.
        /// </summary>
        [SerializeField] private CoopMenuTeamEntry _teamEntryPrefab;

        [SerializeField] private UIButton _uiBlocker;
        [SerializeField] private AutoScrollToSelected _autoScroller;
        [SerializeField] private UIImage _selectedImage;

        [SerializeField] private CanvasGroup _canvasGroup;

        [Inject] private DiContainer _container;
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IClientCommandProcessor _commandProcessor;
        [Inject] private IGameConfig _gameConfig;
        [Inject] private Fennelia.Sound.ISoundManager _soundManager;

        private SimpleGameObjectPool<CoopMenuTeamEntry> _entryPool;

        /// <summary>
        /// Handle returned by Show. It stays set and incomplete while the menu is open; Hide clears
        /// it and completes it.
        /// </summary>
        private Async _async;

        /// <summary>
        /// Passed to every row through SetResources, so index i here is the same index a row
        /// reports when its button i is clicked.
        /// </summary>
        private ResourceEntry[] _resourceEntries;

        /// <summary>
        /// The team that sends resources and whose stock decides canAfford; Show sets it.
        /// </summary>
        private int _currentTeamId;

        public struct ResourceEntry
        {
            public ResourceType type;
            public int amount;
            public bool canAfford;
        }

        public bool IsVisible => gameObject.activeSelf;

        private void OnEnable()
        {
            // Subscribed only while enabled, so a hidden menu neither reacts to blocker clicks nor
            // rechecks resources.
            _uiBlocker.OnClicked += HandleUIBlockerClicked;

            _adventureFacade.Commands.OnResourceUpdated += HandleResourceUpdated;
        }

        private void OnDisable()
        {
            _uiBlocker.OnClicked -= HandleUIBlockerClicked;

            _adventureFacade.Commands.OnResourceUpdated -= HandleResourceUpdated;
        }

        /// <summary>
        /// Zenject calls this after injecting fields, so _gameConfig and _container are ready; it
        /// must run before Show uses the pool.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            BuildResourceEntries();

            _entryPool = new SimpleGameObjectPool<CoopMenuTeamEntry>(_teamEntryPrefab, _teamEntryPrefab.transform.parent, _container);
            _entryPool.OnSpawned += HandleEntrySpawned;
            _entryPool.OnDespawned += HandleEntryDespawned;

            _teamEntryPrefab.gameObject.SetActive(false);
        }

        private void HandleResourceUpdated(ResourceUpdatedPayload payload)
        {
            // Updates for other teams cannot change what the sending team can afford, so they are
            // ignored.
            if (payload.TeamId != _currentTeamId)
                return;

            ReValidate();
        }

        private void BuildResourceEntries()
        {
            ResourceType[] resources =
            {
                ResourceType.Gold,
                ResourceType.Stone,
                ResourceType.Wood,
                ResourceType.Glimmerweave,
                ResourceType.AncientAmber,
                ResourceType.CelestialOrb,
            };

            _resourceEntries = new ResourceEntry[resources.Length];
            for (var i = 0; i < _resourceEntries.Length; i++)
            {
                var resourceType = resources[i];

                // The key is built from the enum name, for example "co-op.resourceAid.Gold".
                // GetValue receives 500 as its second argument for Gold and 1 for every other
                // resource.
                string key = "co-op.resourceAid." + resourceType;
                int amount = _gameConfig.GetValue(key, resourceType == ResourceType.Gold ? 500 : 1);

                // canAfford is left false here; it is only filled in by ReValidate, which Show
                // calls before any row is displayed.
                _resourceEntries[i] = new ResourceEntry
                {
                    type = resourceType,
                    amount = amount
                };
            }
        }

        private void HandleEntrySpawned(CoopMenuTeamEntry entry) => entry.OnResourceClicked += SendResourcesToTeam;
        /// <summary>
        /// Assigning null removes every subscriber. Without it, a reused row would gain another
        /// SendResourcesToTeam handler on each spawn and send the request once per handler.
        /// </summary>
        private void HandleEntryDespawned(CoopMenuTeamEntry entry) => entry.OnResourceClicked = null;

        /// <summary>
        /// teamId is the receiving team reported by the row; index selects the amount and type from
        /// _resourceEntries. The sound plays as soon as the request is sent, whatever the outcome.
        /// </summary>
        private void SendResourcesToTeam(int teamId, int index)
        {
            var data = _resourceEntries[index];

            _commandProcessor.SendRequest(new SendResourcesToAllyCommand.Request(
                _currentTeamId, teamId,
                data.type, data.amount
            ));

            TriggerSound(data.type);
        }

        private void TriggerSound(ResourceType entryType)
        {
            var eventID = "";
            switch (entryType)
            {
                case ResourceType.Gold:
                    eventID = "Adventure_GainGold";
                    break;
                case ResourceType.Wood:
                    eventID = "Adventure_GainWood";
                    break;
                case ResourceType.Stone:
                    eventID = "Adventure_GainStone";
                    break;
                case ResourceType.AncientAmber:
                    eventID = "Adventure_GainAncientAmber";
                    break;
                case ResourceType.Glimmerweave:
                    eventID = "Adventure_GainGlimmerweave";
                    break;
                case ResourceType.CelestialOrb:
                    eventID = "Adventure_GainCelestialOrb";
                    break;
                default:
                    // Only the six types listed in BuildResourceEntries are handled. A type added
                    // there without a case here throws when its button is clicked.
                    throw new ArgumentOutOfRangeException(nameof(entryType), entryType, null);
            }

            _soundManager.PostEvent(eventID);
        }

        public Async Show(int teamId)
        {
            // A second Show while the menu is open returns the existing Async without rebuilding
            // the rows or changing the sending team.
            if (_async is { IsCompleted: false })
            {
                Debug.LogWarning("Coop menu is already open");
                return _async;
            }

            gameObject.SetActive(true);

            _selectedImage.Active = true;
            _uiBlocker.gameObject.SetActive(true);
            _async = new Async();

            // The old partner rows are removed first. The ReValidate below therefore only
            // refreshes _resourceEntries, and each new row gets those values through SetResources.
            _entryPool.DespawnAll();
            _currentTeamId = teamId;

            ReValidate();

            Selectable firstSelectable = null;

            var partnershipTeamSet = _adventureFacade.Teams.GetPartnershipByTeamId(teamId).TeamsInPartnership;
            foreach (int partnershipTeamId in partnershipTeamSet)
            {
                // A partnership includes the sending team itself, which gets no row.
                if (partnershipTeamId == teamId)
                    continue;

                var partnershipTeamState = _adventureFacade.Teams.Get(partnershipTeamId);

                var entry = _entryPool.Spawn();
                entry.gameObject.SetActive(true);
                // Each new row is moved to the front, so the rows end up in reverse of the set's
                // iteration order. All of them sit before the hidden template, which shares their
                // parent.
                entry.transform.SetAsFirstSibling();

                entry.SetResources(_resourceEntries);
                entry.SetTeam(
                    partnershipTeamState.Id,
                    partnershipTeamState.Name,
                    partnershipTeamState.FactionIndex,
                    partnershipTeamState.Color,
                    partnershipTeamState.IsAlive);

                if (firstSelectable == null)
                    firstSelectable = entry.GetFirstSelectable();
            }

            // Run after spawning so that AutoScrollToSelected registers the new rows as scroll
            // entries.
            _autoScroller.Refresh();

            KingdomEntityOverviewMenu.AnimateKingdomMenuIn(_canvasGroup);

            return _async;
        }

        private void ReValidate()
        {
            for (int i = 0; i < _resourceEntries.Length; i++)
            {
                var entry = _resourceEntries[i];
                // ResourceEntry is a struct, so this updates a copy. The next line writes it back;
                // without that line, canAfford would never change in the array.
                entry.canAfford = _adventureFacade.Teams.Get(_currentTeamId).Resources.CanAffordResource(entry.type, entry.amount);
                _resourceEntries[i] = entry;
            }

            foreach (var entry in _entryPool.ActiveEntries)
                entry.SetResources(_resourceEntries);
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            _selectedImage.Active = false;
            _uiBlocker.gameObject.SetActive(false);

            // _async is cleared before Complete is called, so code run during completion sees no
            // open menu. When the menu was not shown, completion is skipped.
            if (_async != null)
            {
                var current = _async;

                _async = null;
                current.Complete();
            }
        }

        /// <summary>
        /// Null-conditional because the pool exists only after Initialize has run.
        /// </summary>
        private void OnDestroy() => _entryPool?.DespawnAll();

        private void HandleUIBlockerClicked()
        {
            // The blocker only closes the menu while it is visible.
            if (IsVisible)
                Hide();
        }
    }
}
