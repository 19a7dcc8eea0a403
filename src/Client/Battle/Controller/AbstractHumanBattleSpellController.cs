/*
 * Tracks one spell cast at a time, from choosing a spell to sending the cast. HandleSpellCastBegin
 * picks a tier and enters a casting state. The input modules then call the click handlers, and
 * each click adds a target tile. Once the tier's target count is reached, the cast command goes to
 * the battle facade and OnSpellCast is raised. SetState is the single point that registers and
 * unregisters the exit input and runs the enter and exit hooks, so subclasses only supply those
 * hooks and SetInputCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Spells;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.Controller
{
    // The spell-casting part of the human battle controller: which spell is being aimed, in which
    // casting state, and the targets picked so far. When a tier's number of targets is reached the
    // cast is made and the controller goes back to None, which returns the battle controller to the current troop.
    public abstract class AbstractHumanBattleSpellController : IHumanBattleSpellController, IInitializable, IDisposable, ITickable
    {
        /// <summary>
        /// None and Free are both non-casting states: Tick does nothing in them and clicks are
        /// ignored.
        /// </summary>
        public enum State
        {
            None,
            Free,
            CastingBacteriaSpell,
            CastingTeleportSpell,
            CastingSummonSpell
        }

        [Inject] protected readonly IInputManager _inputManager;
        [Inject] protected readonly IClientBattleFacade _battleFacade;
        protected IClientBattleFacade CommonBattleFacade => _battleFacade;
        [Inject] protected readonly IBattleGridManager _battleGridManager;
        [Inject] protected readonly IBattleHudSignals _battleHudSignals;
        [Inject] protected readonly IHumanBattleControllerUtility _controllerUtility;

        protected ISpellDefinition _currentSpell;
        protected SpellTier _currentSpellTier;
        protected Vector2Int _currentHoverTile;
        /// <summary>
        /// Filled in the order the targets are clicked and never holds the same tile twice. It is
        /// cleared at the start and end of every cast.
        /// </summary>
        protected readonly List<Vector2Int> _selectedTargets = new List<Vector2Int>();

        // Raised with the spell and its targets when a cast is complete.
        public event Action<ISpellDefinition, IReadOnlyList<Vector2Int>> OnSpellCast;

        public State CurrentState { get; private set; } = State.None;
        public ISpellDefinition CurrentSpell => _currentSpell;
        public SpellTier CurrentSpellTier => _currentSpellTier;
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<Vector2Int> SelectedTargets => _selectedTargets;

        public Vector2Int CurrentHoverTile
        {
            get => _currentHoverTile;
            set => _currentHoverTile = value;
        }

        public virtual void Initialize()
        {
        }

        public virtual void Dispose()
        {
            // Also runs when no cast was active, so every callback this object registered is
            // removed on disposal.
            _inputManager.Unregister(this);
        }

        protected abstract void SetInputCallback();

        /// <summary>
        /// Per-frame work happens only while aiming, and each casting state gets its own update
        /// hook.
        /// </summary>
        public void Tick()
        {
            switch (CurrentState)
            {
                case State.CastingBacteriaSpell:
                    HandleBacteriaCastingUpdate();
                    break;
                case State.CastingTeleportSpell:
                    HandleTeleportCastingUpdate();
                    break;
                case State.CastingSummonSpell:
                    HandleSummonCastingUpdate();
                    break;
            }
        }

        public void SetState(State state)
        {
            // The exit hook runs while CurrentState still holds the old casting state, so
            // overrides can still see it.
            if (IsCasting(CurrentState) && CurrentState != state)
            {
                HandleExitCastingState();
            }

            State previous = CurrentState;
            CurrentState = state;
            if (previous == state)
            {
                // Setting the current state again neither re-registers input nor re-runs the enter
                // hook.
                return;
            }

            // The cast takes Escape (and the gamepad's cancel) only while it aims.
            if (IsCasting(state) && !IsCasting(previous))
            {
                // Switching from one casting state to another keeps the existing registration
                // instead of adding a second one.
                SetInputCallback();
            }
            else if (!IsCasting(state) && IsCasting(previous))
            {
                _inputManager.Unregister(this);
            }

            switch (state)
            {
                case State.CastingBacteriaSpell:
                    HandleBacteriaCastingEnter();
                    break;
                case State.CastingTeleportSpell:
                    HandleTeleportCastingEnter();
                    break;
                case State.CastingSummonSpell:
                    HandleSummonCastingEnter();
                    break;
            }
        }

        public void SetCurrentTile(Vector2Int currentTile)
        {
            _currentHoverTile = currentTile;
        }

        public void HandleSpellCastBegin(ISpellDefinition definition)
        {
            if (definition == null || definition.Tiers == null || definition.Tiers.Count == 0)
            {
                return;
            }

            _currentSpell = definition;
            // The clamp keeps the index valid whatever LowestAvailableTier says. With three tiers,
            // 5 becomes index 2 and -1 becomes index 0.
            _currentSpellTier = definition.Tiers[Mathf.Clamp(definition.LowestAvailableTier, 0, definition.Tiers.Count - 1)];
            // Clearing here drops any targets left over from a spell that was replaced before it
            // was cast.
            _selectedTargets.Clear();
            // Teleport tiers aim in the teleport state; every other effect type aims in the
            // bacteria state.
            SetState(_currentSpellTier.EffectType == SpellEffectType.Teleport ? State.CastingTeleportSpell : State.CastingBacteriaSpell);
        }

        public void HandleCastBacteriaSpellClick(Vector2Int position)
        {
            AddTarget(position);
        }

        public void HandleCastTeleportSpellClick(Vector2Int position)
        {
            AddTarget(position);
        }

        public void HandleCastSummonSpellClick(Vector2Int position)
        {
            AddTarget(position);
        }

        /// <summary>
        /// The int2 overloads only convert to Vector2Int and forward to the matching handler.
        /// </summary>
        public void HandleCastBacteriaSpellClick(int2 position)
        {
            HandleCastBacteriaSpellClick(new Vector2Int(position.x, position.y));
        }

        public void HandleCastTeleportSpellClick(int2 position)
        {
            HandleCastTeleportSpellClick(new Vector2Int(position.x, position.y));
        }

        public void HandleCastSummonSpellClick(int2 position)
        {
            HandleCastSummonSpellClick(new Vector2Int(position.x, position.y));
        }

        public void HandleSpellCastCancelled()
        {
            // Without this guard, a stray exit key outside a cast would raise the spellbook cancel
            // signal.
            if (!IsCasting(CurrentState))
            {
                return;
            }

            ClearCast();
            _battleHudSignals.OnSpellbookCancelCast?.Invoke();
        }

        /// <summary>
        /// This is the handler that the exit-key callback calls.
        /// </summary>
        public void HandleHotkeyExitMenu()
        {
            HandleSpellCastCancelled();
        }

        protected virtual void HandleExitCastingState()
        {
            _battleGridManager.ClearSelectedTargets();
        }

        protected virtual void HandleBacteriaCastingEnter()
        {
        }

        protected virtual void HandleBacteriaCastingUpdate()
        {
        }

        protected virtual void HandleTeleportCastingEnter()
        {
        }

        protected virtual void HandleTeleportCastingUpdate()
        {
        }

        protected virtual void HandleSummonCastingEnter()
        {
        }

        protected virtual void HandleSummonCastingUpdate()
        {
        }

        private void AddTarget(Vector2Int position)
        {
            // A click is dropped when nothing is being cast, when the tile is already picked, or
            // when the troop on it (null for an empty tile) does not fit the tier's target type.
            if (!IsCasting(CurrentState) || _selectedTargets.Contains(position) || !IsAllowedTarget(_battleFacade.Troops.GetAtPoint(position)))
            {
                return;
            }

            _selectedTargets.Add(position);
            // The grid highlight is refreshed after every accepted pick, not only when the cast
            // completes.
            _battleGridManager.SetSelectedTargets(_selectedTargets);
            // Max(1, …) makes a tier with zero targets cast on its first pick. With
            // AmountOfTargets 2, the first pick returns here and the second one casts.
            if (_selectedTargets.Count < Math.Max(1, _currentSpellTier.AmountOfTargets))
            {
                return;
            }

            // Spell, tier index and targets are all captured before ClearCast, because ClearCast
            // nulls the spell and tier and empties the list. The copy made by ToList is what both
            // the command and the event receive.
            ISpellDefinition spell = _currentSpell;
            List<Vector2Int> targets = _selectedTargets.ToList();
            int tier = spell.Tiers.IndexOf(_currentSpellTier);
            // The controller is already back in None when the command and event run, so handlers
            // that start a new cast are not overwritten afterwards.
            ClearCast();
            _battleFacade.Commands.CastSpell(spell, tier, targets);
            OnSpellCast?.Invoke(spell, targets);
        }

        // A spell of one enemy (or one ally) takes only a troop of the other side (or its own side); other spells take any tile.
        private bool IsAllowedTarget(SongsOfConquest.Common.Battle.IBattleTroopState troop)
        {
            switch (_currentSpellTier.Target)
            {
                case SpellTargetType.Enemy:
                case SpellTargetType.EnemySingle:
                case SpellTargetType.SingleEnemy:
                case SpellTargetType.SingleEnemyNoCommander:
                    // Teams.Current is the side whose turn it is, so "enemy" means any troop not
                    // on the current team.
                    return troop != null && troop.TeamId != _battleFacade.Teams.Current.Id;
                case SpellTargetType.Ally:
                case SpellTargetType.FriendlySingle:
                case SpellTargetType.SingleAlly:
                case SpellTargetType.SingleAllyNoCommander:
                    return troop != null && troop.TeamId == _battleFacade.Teams.Current.Id;
                default:
                    return true;
            }
        }

        private void ClearCast()
        {
            // Leaving the casting state first clears the grid targets through the exit hook and
            // unregisters the exit input. Only then are the fields reset and the HUD told to clear
            // its targets.
            SetState(State.None);
            _currentSpell = null;
            _currentSpellTier = null;
            _selectedTargets.Clear();
            _battleHudSignals.OnClearSpellTargets?.Invoke();
        }

        private static bool IsCasting(State state)
        {
            return state == State.CastingBacteriaSpell || state == State.CastingTeleportSpell || state == State.CastingSummonSpell;
        }
    }

    // The spell controller that the battle scene binds: the mouse and keyboard exit key cancels.
    public class HumanBattleSpellController : AbstractHumanBattleSpellController
    {
        protected override void SetInputCallback()
        {
            // Registered only while aiming, and removed again by Unregister(this) when the state
            // leaves casting.
            _inputManager.AddInputCallback(InputLevel.Global_Normal, InputActions.UI.ExitMenu, HandleHotkeyExitMenu);
        }
    }
}
