/*
 * Holds three plain HUD controllers that Zenject builds with inspector Settings and drives through
 * IInitializable and IDisposable. Each subscribes to facade command events in Initialize, draws
 * once, and unsubscribes in Dispose. The commander panel redraws only for the selected commander.
 * The town list and the objectives despawn all their pooled entries and rebuild them from the team
 * in control on every refresh, so no entry keeps state from one refresh to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement.Icons;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Objectives;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    // The panel of the selected commander: its portrait, name, movement, experience and essences, kept up as they change; an essence that rises bursts at its text.
    public class CommanderHUD : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public GameObject Root;
            public CommanderHUDPortrait Portrait;
            public UITextMesh NameText;
            public MovementActionButton MoveButton;
            public UITextMesh ExperienceText;
            public UITextMesh EssenceTextPrefab;
            public Transform EssenceParent;
            public EssenceVFXHandler EssenceVFXPrefab;
        }

        /// <summary>
        /// Fixed order of the essence texts: index i here matches _essenceTexts[i] and
        /// _shownEssences[i].
        /// </summary>
        private static readonly EssenceType[] ShownEssences = { EssenceType.Order, EssenceType.Creation, EssenceType.Chaos, EssenceType.Arcana, EssenceType.Destruction };

        private readonly Settings _settings;
        private readonly ISelectionHandler _selectionHandler;
        private readonly IClientAdventureFacade _facade;
        private readonly IFactionLookup _factionLookup;
        private readonly List<UITextMesh> _essenceTexts = new List<UITextMesh>();
        // The commander and the essence amounts that the texts show, so that a rise is seen.
        private int _shownCommanderId = -1;
        private readonly int[] _shownEssences = new int[ShownEssences.Length];

        public CommanderHUD(Settings settings, ISelectionHandler selectionHandler, IClientAdventureFacade facade, IFactionLookup factionLookup)
        {
            _settings = settings;
            _selectionHandler = selectionHandler;
            _facade = facade;
            _factionLookup = factionLookup;
        }

        public IReadOnlyList<UITextMesh> EssenceTexts => _essenceTexts;

        public void Initialize()
        {
            _selectionHandler.OnCommanderChanged += HandleCommanderChanged;
            _facade.Commands.OnCommanderGainedXP += HandleCommanderGainedXP;
            _facade.Commands.OnCommanderMovementDecreased += HandleCommanderStateChanged;
            _facade.Commands.OnCommanderInternalStateChanged += HandleCommanderStateChanged;
            // Draws once at start, so the panel matches a commander who is already selected.
            Refresh();
        }

        public void Dispose()
        {
            _selectionHandler.OnCommanderChanged -= HandleCommanderChanged;
            _facade.Commands.OnCommanderGainedXP -= HandleCommanderGainedXP;
            _facade.Commands.OnCommanderMovementDecreased -= HandleCommanderStateChanged;
            _facade.Commands.OnCommanderInternalStateChanged -= HandleCommanderStateChanged;
        }

        private void HandleCommanderChanged(CommanderChangedPayload payload)
        {
            Refresh();
        }

        private void HandleCommanderGainedXP(Common.Gamestate.Facade.CommanderGainedXpPayload payload)
        {
            HandleCommanderStateChanged(payload.Commander);
        }

        private void HandleCommanderStateChanged(Common.Gamestate.ICommanderState commander)
        {
            // Events for other commanders are ignored. With no commander selected, the nullable Id
            // is null and never equal.
            if (commander.Id == _selectionHandler.SelectedCommander?.Id)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            var commander = _selectionHandler.SelectedCommander;
            // Without a commander the whole panel hides and nothing else is touched.
            _settings.Root?.SetActive(commander != null);
            if (commander == null)
            {
                return;
            }

            _settings.Portrait?.SetCommander(commander);
            if (_settings.NameText != null)
            {
                _settings.NameText.Text = _facade.Commanders.GetName(commander.Id);
            }

            _settings.MoveButton?.SetCommander(commander);
            _settings.MoveButton?.SetCanMove(commander.MovesLeft > 0);
            RefreshExperience(commander);
            RefreshEssences(commander);
        }

        private void RefreshExperience(Common.Gamestate.ICommanderState commander)
        {
            if (_settings.ExperienceText == null)
            {
                return;
            }

            (bool hasLimit, int limit) = _facade.Teams.CommanderLevelLimit(commander.TeamId);
            // Max is the experience needed for the next level: a level 4 commander shows its
            // current experience over GetExperienceForLevel(5).
            var details = new ExperienceBarDetails
            {
                Current = commander.Stats.Experience,
                Max = CommanderLevelUtility.GetExperienceForLevel(commander.Level + 1),
                ReachedLevelMax = hasLimit && commander.Level >= limit,
                LocalizedName = _facade.Commanders.GetName(commander.Id),
            };
            // At the team's level limit only the current value is shown, e.g. 1200 instead of 1200
            // / 1500.
            _settings.ExperienceText.Text = details.ReachedLevelMax ? details.Current.ToString() : details.Current + " / " + details.Max;
            _settings.ExperienceText.SetDetails(details);
        }

        private void RefreshEssences(Common.Gamestate.ICommanderState commander)
        {
            // Without a prefab no texts exist, and _shownCommanderId is left unchanged.
            if (_settings.EssenceTextPrefab == null)
            {
                return;
            }

            for (int i = 0; i < ShownEssences.Length; i++)
            {
                // Texts are created once, on first need, and reused by every later refresh and for
                // every commander.
                if (_essenceTexts.Count <= i)
                {
                    _essenceTexts.Add(UnityEngine.Object.Instantiate(_settings.EssenceTextPrefab, _settings.EssenceParent));
                }

                EssenceType type = ShownEssences[i];
                int amount = commander.EssenceWallet.Get(type);
                // A burst needs the same commander and a rise. If commander 7 goes from 3 to 5
                // Chaos, the Chaos text bursts, while switching to commander 9 with 10 Chaos only
                // records 10. The initial -1 keeps the first draw from bursting.
                if (commander.Id == _shownCommanderId && amount > _shownEssences[i] && _settings.EssenceVFXPrefab != null)
                {
                    UnityEngine.Object.Instantiate(_settings.EssenceVFXPrefab, _settings.EssenceParent).Setup(type, _essenceTexts[i].transform.localPosition);
                }
                _shownEssences[i] = amount;
                _essenceTexts[i].Text = amount.ToString();
                _essenceTexts[i].SetDetails(new EssenceDetails
                {
                    Type = type,
                    IncomeFromTroops = _facade.Commanders.GetTotalEssenceIncome(commander.Id, type),
                    FactionLookup = _factionLookup,
                    AdventureFacade = _facade,
                    InAdventure = true,
                });
            }
            // Recorded after the loop, so the comparisons above use the previously shown
            // commander.
            _shownCommanderId = commander.Id;
        }
    }

    // The list of the local team's towns; choosing one selects it (and closes the list if set so). The gamepad's town-list key
    // (D-pad up) focuses its first entry.
    public class TownListUI : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public bool CloseOnSelect;
            public InputIcon HotkeyInputIcon;
            public GameObject Root;
        }

        private readonly Settings _settings;
        private readonly IUIPool<ITownListHUDEntry> _pool;
        private readonly IClientAdventureFacade _facade;
        private readonly ISelectionHandler _selectionHandler;
        /// <summary>
        /// Decides whether choosing a town hides Root.
        /// </summary>
        private readonly bool _closeOnSelect;
        private readonly List<ITownListHUDEntry> _entries = new List<ITownListHUDEntry>();
        /// <summary>
        /// Zenject injects fields before it calls Initialize, so this is set when the gamepad
        /// callback is registered.
        /// </summary>
        [Inject] private SongsOfConquest.Client.InputManagement.IInputManager _inputManager;

        public TownListUI(Settings settings, IUIPool<ITownListHUDEntry> pool, IClientAdventureFacade facade, ISelectionHandler selectionHandler,
            bool closeOnSelect)
        {
            _settings = settings;
            _pool = pool;
            _facade = facade;
            _selectionHandler = selectionHandler;
            _closeOnSelect = closeOnSelect;
        }

        public IReadOnlyList<ITownListHUDEntry> Entries => _entries;

        public void Initialize()
        {
            _facade.Commands.OnNewTurn += HandleNewTurn;
            _facade.Commands.OnMapEntityClaimed += HandleEntityClaimed;
            _facade.Commands.OnMapEntitySiegeStateChanged += HandleSiegeStateChanged;
            _inputManager.AddInputCallback(SongsOfConquest.Client.InputManagement.InputLevel.ClientInput, SongsOfConquest.Client.InputManagement.InputActions.Gamepad.SelectTownList, HandleSelectTownListKey);
            Refresh();
        }

        public void Dispose()
        {
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _facade.Commands.OnMapEntityClaimed -= HandleEntityClaimed;
            _facade.Commands.OnMapEntitySiegeStateChanged -= HandleSiegeStateChanged;
            _inputManager.Unregister(this);
            // Pooled entries are returned and the list emptied, so no entry outlives the HUD.
            _pool.DespawnAll();
            _entries.Clear();
        }

        // The list follows the team in control, and the towns that change hands.
        private void HandleNewTurn(OnNewTurnPayload payload) => Refresh();

        private void HandleEntityClaimed(Common.Gamestate.Facade.OnMapEntityClaimedPayload payload) => Refresh();

        private void HandleSiegeStateChanged(int entityId, MapEntityClaimState state) => Refresh();

        public void Refresh()
        {
            // Full rebuild: every entry goes back to the pool and is spawned again, so the order
            // follows GetAllOwnedEntitiesWithinCategory.
            _pool.DespawnAll();
            _entries.Clear();
            // With no team in control the list stays empty.
            if (_facade.Teams.LocalTeamInControl == null)
            {
                return;
            }

            foreach (IMapEntity town in _facade.MapEntities.GetAllOwnedEntitiesWithinCategory(_facade.Teams.LocalTeamInControlId, MapEntityCategory.Town))
            {
                ITownListHUDEntry entry = _pool.Spawn();
                entry.SetTown(town);
                // Assigned, not added, so a reused pooled entry carries only this handler.
                entry.OnUIEvent = HandleEntryEvent;
                _entries.Add(entry);
            }
        }

        private void HandleSelectTownListKey()
        {
            if (_entries.Count > 0)
            {
                // Moves gamepad focus to the first town; with an empty list the key does nothing.
                EventSystem.current.SetSelectedGameObject(_entries[0].GetSelectable().gameObject);
            }
        }

        private void HandleEntryEvent(ITownListHUDEntry entry, TownListHUDEntryEvent @event, BaseEventData eventData)
        {
            // Other entry events do nothing here; only a click or a gamepad submit chooses the
            // town.
            if (@event != TownListHUDEntryEvent.Clicked && @event != TownListHUDEntryEvent.Submit)
            {
                return;
            }

            // The selection is tagged as coming from the HUD.
            _selectionHandler.Select(entry.Town, SelectionSource.HUD);
            if (_closeOnSelect)
            {
                _settings.Root?.SetActive(false);
            }
        }
    }

    // The objectives of the local team, one entry per objective group.
    public class ObjectivesHUD : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public GameObject Root;
        }

        private readonly Settings _settings;
        private readonly IUIPool<IObjectivesHUDEntry> _pool;
        private readonly IObjectiveProvider[] _providers;
        private readonly IClientAdventureFacade _facade;
        private readonly List<IObjectivesHUDEntry> _entries = new List<IObjectivesHUDEntry>();

        public ObjectivesHUD(Settings settings, IUIPool<IObjectivesHUDEntry> pool, IObjectiveProvider[] providers, IClientAdventureFacade facade)
        {
            _settings = settings;
            _pool = pool;
            // A missing provider array is treated as no providers.
            _providers = providers ?? Array.Empty<IObjectiveProvider>();
            _facade = facade;
        }

        public IReadOnlyList<IObjectivesHUDEntry> Entries => _entries;

        public void Initialize()
        {
            _facade.Commands.OnNewTurn += HandleNewTurn;
            Refresh();
        }

        public void Dispose()
        {
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _pool.DespawnAll();
            _entries.Clear();
        }

        public void Refresh()
        {
            _pool.DespawnAll();
            _entries.Clear();
            int teamId = _facade.Teams.LocalTeamInControlId;
            // Objectives from all providers are merged into entries by group. With A and C in
            // group 1 and B in group 2, the first spawned entry takes A and then C and the second
            // takes B, provided each entry reports handling the group it was given.
            foreach (Objective objective in _providers.SelectMany(provider => provider.GetAllForTeam(teamId)))
            {
                IObjectivesHUDEntry entry = _entries.FirstOrDefault(existing => existing.HandlesObjectiveGroup(objective.objectiveGroup));
                if (entry == null)
                {
                    entry = _pool.Spawn();
                    _entries.Add(entry);
                }

                entry.AddObjective(objective);
            }

            foreach (IObjectivesHUDEntry entry in _entries)
            {
                // Text is built only after all objectives are added, so each entry shows its whole
                // group.
                entry.RefreshText();
            }

            // The panel hides when the team has no objectives.
            _settings.Root?.SetActive(_entries.Count > 0);
        }

        // The objectives follow the team in control.
        private void HandleNewTurn(OnNewTurnPayload payload) => Refresh();
    }
}
