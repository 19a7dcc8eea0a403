/*
 * Gives gamepad players targeting for bacteria, teleport and summon battle spells. Entering one of
 * these casting states shows a hex cursor and builds quick-target points from troop positions.
 * Each update then moves the hover tile, either by snapping between those points or by stepping
 * one tile per stick push. It places the cursor there, highlights a path, and casts at that tile
 * when confirm is pressed. `Initialize` must run before any casting state begins, since it creates
 * `_navigatePoints`. The cursor is created on the first casting entry and is only hidden
 * afterwards.
 */
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Battle.Actions;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Battle.Controller
{
    public class GamepadHumanBattleSpellController : AbstractHumanBattleSpellController
    {

        /// <summary>
        /// Turns stick deflection into discrete tile steps for free cursor movement; its settings
        /// are fixed once in the constructor.
        /// </summary>
        private ClickAxis2Poller _clickAxis2;

        private GamepadNavigatePoints _navigatePoints;
        private Transform _gamepadVisualCursor;

        [Inject]
        private readonly ICartographyConverter _converter;

        [Inject]
        public GamepadHumanBattleSpellController()
        {
            _clickAxis2 = ClickAxis2Poller.Create(deadZone: .5f, threshold: .2f, maxJoyRange: .5f);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Built here rather than in the constructor; every casting entry clears and refills
            // its `Rects`, so `Initialize` has to have run first.
            _navigatePoints = new GamepadNavigatePoints(new LinearRepeatSettings(), targetCount: 36, radius: 45);
        }

        protected override void SetInputCallback()
        {
            _inputManager.AddInputCallback(InputLevel.BATTLE_TROOP_INFO, InputActions.UI.ExitMenu, HandleHotkeyExitMenu);
            // Both exit and cancel go to the same handler.
            _inputManager.AddInputCallback(InputLevel.BATTLE_TROOP_INFO, InputActions.UI.Cancel, HandleHotkeyExitMenu);

            // The update handlers query keys and the stick with this instance as owner.
            _inputManager.RegisterAsButtonPoller(this, InputLevel.BATTLE_TROOP_INFO);
        }

        void ActivateCursor()
        {
            // The prefab is loaded and instantiated only on first activation; later calls just
            // re-enable the same object.
            if (_gamepadVisualCursor == null)
            {
                Transform cursorPrefab = Resources.Load<Transform>("Switch/HexBattleCursor");
                _gamepadVisualCursor = UnityEngine.Object.Instantiate(cursorPrefab);
            }

            _gamepadVisualCursor.gameObject.SetActive(true);
        }

        protected override void HandleExitCastingState()
        {
            base.HandleExitCastingState();
            // The cursor is hidden rather than destroyed, so the next casting entry reuses it.
            _gamepadVisualCursor.gameObject.SetActive(false);
        }

        protected override void HandleBacteriaCastingEnter()
        {
            base.HandleBacteriaCastingEnter();
            ActivateCursor();
            
            // Quick targets are ranked by distance from `_currentHoverTile` as it stands on entry.
            TrySetupQuickTargeting(_currentSpellTier);
        }

        protected override void HandleBacteriaCastingUpdate()
        {
            base.HandleBacteriaCastingUpdate();
            UpdateTileCursor();

            // Each press casts once at whatever tile the cursor update just settled on.
            if (_inputManager.IsKeyDown(this, InputActions.Gamepad.CursorConfirm))
                HandleCastBacteriaSpellClick(_currentHoverTile.ToInt2());
        }

        protected override void HandleTeleportCastingEnter()
        {
            base.HandleTeleportCastingEnter();
            ActivateCursor();

            TrySetupQuickTargeting(_currentSpellTier);
        }

        protected override void HandleSummonCastingEnter()
        {
            base.HandleSummonCastingEnter();
            ActivateCursor();

            TrySetupQuickTargeting(_currentSpellTier);
        }

        protected override void HandleTeleportCastingUpdate()
        {
            base.HandleTeleportCastingUpdate();
            UpdateTileCursor();

            if (_inputManager.IsKeyDown(this, InputActions.Gamepad.CursorConfirm))
                HandleCastTeleportSpellClick(_currentHoverTile.ToInt2());
        }

        protected override void HandleSummonCastingUpdate()
        {
            base.HandleSummonCastingUpdate();
            UpdateTileCursor();

            if (_inputManager.IsKeyDown(this, InputActions.Gamepad.CursorConfirm))
                HandleCastSummonSpellClick(_currentHoverTile.ToInt2());
        }

        void UpdateTileCursor()
        {
            Vector2 stick = _inputManager.GetStick(this, InputActions.Gamepad.MoveCursor);

            // Snaps between precomputed troop positions when quick targeting applies; otherwise
            // the stick moves the cursor tile by tile.
            if (ShouldUseQuickTarget(_currentSpellTier, _selectedTargets.Count, _navigatePoints))
            {
                _navigatePoints.Tick(stick);
                _currentHoverTile = _navigatePoints.SelectedAsVecInt2();
            }
            else
            {
                // For example, a push to the right giving (1,0) from hover (3,4) proposes (4,4),
                // which is kept only if it is on the map; a zero step leaves the hover unchanged.
                Vector2Int tileAxis = _clickAxis2.Tick(stick).ToVector2Int();
                if (tileAxis.x != 0 || tileAxis.y != 0)
                {
                    Vector2Int newHoverTile = _currentHoverTile + tileAxis;
                    if (_converter.IsWithinMap(newHoverTile.ToInt2()))
                        _currentHoverTile = newHoverTile;
                }
            }

            _gamepadVisualCursor.position = _converter.PointToWorld(_currentHoverTile.ToInt2());
            // A path from the current troop is computed only when the hovered tile is walkable for
            // the current team; otherwise null goes to the grid.
            var path = _battleFacade.Level.IsWalkable(_battleFacade.Teams.Current.Id, _currentHoverTile) ? _battleFacade.Level.PointsInPath(_battleFacade.Troops.Current, _battleFacade.Troops.Current.Position, _currentHoverTile) : null;
            _battleGridManager.SetCurrentTile(_currentHoverTile, path);
        }

        static bool ShouldUseQuickTarget(SpellTier spell, int currentTargetCount, GamepadNavigatePoints navigatePoints)
        {
            // With no points collected, the method falls back to free stepping.
            if (navigatePoints.Rects.Count == 0)
                return false;
            // Once a teleport has a troop picked and its destination is not the origin, the next
            // pick is a free tile, so stepping mode is used.
            if (spell.EffectType == SpellEffectType.Teleport && currentTargetCount > 0 && spell.TeleportDestination != SpellTeleportDestination.Origin)
                return false;

            // These are exactly the target types that `TrySetupQuickTargeting` fills; every other
            // type steps freely.
            switch (spell.Target)
            {
                case SpellTargetType.Allies:
                case SpellTargetType.Enemies:
                case SpellTargetType.RangedAlly:
                case SpellTargetType.RangedEnemy:
                case SpellTargetType.Target:
                    return true;
            }

            return false;
        }

        void TrySetupQuickTargeting(SpellTier spellTier)
        {
            // Cleared so points from the previous spell never carry over.
            _navigatePoints.Rects.Clear();

            int currentTeamId = _battleFacade.Teams.Current.Id;

            // The pooled list returns to the pool when `resource` is disposed at method exit,
            // after `AddPoints` has consumed it.
            using var resource = ListPool<Vector2Int>.Get(out var targets);

            int currentTargetIndex = -1;
            // Starting at -1 and infinity guarantees the first candidate becomes the nearest.
            float currentSqrDist = float.PositiveInfinity;
            switch (spellTier.Target)
            {
                case SpellTargetType.Allies:
                    foreach (var allies in _battleFacade.Troops.GetAllAlliesOf(currentTeamId))
                    {
                        targets.Add(allies.Position);
                        UpdateNearestIndex(ref currentTargetIndex, ref currentSqrDist, _currentHoverTile, targets);
                    }
                    break;
                case SpellTargetType.Enemies:
                    foreach (var enemies in _battleFacade.Troops.GetAllEnemiesOf(currentTeamId))
                    {
                        targets.Add(enemies.Position);
                        UpdateNearestIndex(ref currentTargetIndex, ref currentSqrDist, _currentHoverTile, targets);
                    }
                    break;
                case SpellTargetType.RangedAlly:
                    foreach (var rangedAlly in _battleFacade.Troops.GetAllRangedAlliesOf(currentTeamId))
                    {
                        targets.Add(rangedAlly.Position);
                        UpdateNearestIndex(ref currentTargetIndex, ref currentSqrDist, _currentHoverTile, targets);
                    }
                    break;
                case SpellTargetType.RangedEnemy:
                    foreach (var rangedEnemy in _battleFacade.Troops.GetAllRangedEnemiesOf(currentTeamId))
                    {
                        targets.Add(rangedEnemy.Position);
                        UpdateNearestIndex(ref currentTargetIndex, ref currentSqrDist, _currentHoverTile, targets);
                    }
                    break;
                case SpellTargetType.Target:
                    // Only enemies compete for nearest here; allies are appended afterwards
                    // without ranking, so an enemy is preselected whenever one exists.
                    foreach (var enemies in _battleFacade.Troops.GetAllEnemiesOf(currentTeamId))
                    {
                        targets.Add(enemies.Position);
                        UpdateNearestIndex(ref currentTargetIndex, ref currentSqrDist, _currentHoverTile, targets);
                    }
                    foreach (var allies in _battleFacade.Troops.GetAllAlliesOf(currentTeamId))
                    {
                        targets.Add(allies.Position);
                    }
                    break;
            }

            if (targets.Count > 0)
            {
                // Moves the nearest point to the front so that `Selected = 0` picks it. If there
                // are no enemies in the `Target` case, the index stays -1 and the first ally is
                // selected.
                if (currentTargetIndex > 0)
                    targets.Swap(0, currentTargetIndex);

                _navigatePoints.AddPoints(targets);
                _navigatePoints.Selected = 0;
            }
        }

        /// <summary>
        /// Examines only the last entry, so it must be called right after each `Add`. For example,
        /// with hover (0,0), adding (3,0) gives squared distance 9 and index 0; adding (1,1) then
        /// gives 2 and index 1. The strict comparison keeps the earlier point on ties.
        /// </summary>
        internal static void UpdateNearestIndex(ref int index, ref float sqrDistance, Vector2Int currentPos, List<Vector2Int> positions)
        {
            var currentSqrDist = (positions[^1] - currentPos).sqrMagnitude;
            if (currentSqrDist < sqrDistance)
            {
                index = positions.Count - 1;
                sqrDistance = currentSqrDist;
            }
        }


    }
}
