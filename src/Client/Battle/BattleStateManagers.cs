/*
 * Four managers for the battle's input visuals: the pointer, the grid overlay, troop outlines and
 * the path preview. Each keeps its own State enum and current tile. Setting the tile or the state
 * redraws at once, while setting the spell, inspected troop, targets, hover troop or destination
 * only stores the value. The State enums differ from manager to manager, so the caller sets each
 * one separately.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Grid;
using _6_GameLogicLayer.Battle.Client.PathRenderer;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    // The battle cursor: the pointer takes the look of what a click on its tile does for the current troop.
    public class BattleCursorManager : IBattleCursorManager, System.IDisposable
    {
        // The pointer's looks: a strike, a move, an inspection and an ability's target.
        [System.Serializable]
        public class Settings
        {
            public Texture2D Attack;
            public Texture2D Move;
            public Texture2D Inspect;
            public Texture2D Target;
        }

        private readonly Settings _settings;
        private readonly IClientBattleFacade _battleFacade;

        public BattleCursorManager(Settings settings, IClientBattleFacade battleFacade)
        {
            _settings = settings;
            _battleFacade = battleFacade;
        }

        public enum State
        {
            None,
            CurrentTroop,
            InspectTroop,
            InspectTile,
            ChoosingAbilityTarget
        }

        public State CurrentState { get; private set; }
        public Vector2Int CurrentTile { get; private set; }
        public ISpellDefinition CurrentSpell { get; private set; }
        public SpellTier CurrentSpellTier { get; private set; }

        public void SetCurrentTile(Vector2Int currentTile)
        {
            CurrentTile = currentTile;
            RefreshCursor();
        }

        public void SetState(State state)
        {
            CurrentState = state;
            RefreshCursor();
        }

        public void SetCurrentSpell(ISpellDefinition spellDefinition, SpellTier currentTier)
        {
            CurrentSpell = spellDefinition;
            CurrentSpellTier = currentTier;
        }

        // An enemy that the current troop strikes from here or walks up to, a free tile in its reach, else what is inspected or targeted.
        private void RefreshCursor()
        {
            IBattleTroopState troop = _battleFacade.Troops.Current;
            // With no current troop, no enemy is looked up, so nothing counts as a strike.
            IBattleTroopState enemy = troop == null ? null : _battleFacade.Troops.GetAtPoint(CurrentTile);
            // A strike needs a troop of another team that is attackable from the current position
            // or within melee reach, where the troop can walk up to it.
            bool strikes = enemy != null && enemy.TeamId != troop.TeamId && (_battleFacade.Level.AllAttackableEnemiesFromCurrentPosition(troop).Contains(enemy) || _battleFacade.Level.AllEnemiesWithinMeleeReach(troop).Contains(enemy));
            // The arms are tried in order, so a strike wins over a move. An inspected tile with no
            // strike shows Inspect. In CurrentTroop, a tile that is neither a strike nor walkable
            // within MovesLeft gives null.
            Texture2D look = CurrentState switch
            {
                State.CurrentTroop or State.InspectTroop when strikes => _settings.Attack,
                State.CurrentTroop when troop != null && _battleFacade.Level.IsWalkable(troop.TeamId, CurrentTile) && _battleFacade.Level.IsPointWithinReach(troop, troop.Position, CurrentTile, troop.MovesLeft) => _settings.Move,
                State.InspectTroop or State.InspectTile => _settings.Inspect,
                State.ChoosingAbilityTarget => _settings.Target,
                _ => null
            };
            // The hotspot is the texture's top-left corner, and a null texture restores the system
            // pointer.
            Cursor.SetCursor(look, Vector2.zero, CursorMode.Auto);
        }

        // The pointer's own look comes back when the battle goes.
        public void Dispose()
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    // The grid overlay: the hovered tile and path, the inspected troop, the chosen targets.
    public class BattleGridManager : IBattleGridManager
    {
        public enum State
        {
            None,
            CurrentTroop,
            InspectTroop,
            InspectTile,
            InspectEntity,
            ShowAllEnemyInfluence,
            ChoosingAbilityTarget
        }

        /// <summary>
        /// The manager keeps its own copy of the targets, so later changes to the caller's list do
        /// not reach it.
        /// </summary>
        private readonly List<Vector2Int> _selectedTargets = new List<Vector2Int>();
        private readonly IGrid _grid;

        public BattleGridManager(IGrid grid)
        {
            _grid = grid;
        }

        public State CurrentState { get; private set; }
        public Vector2Int CurrentTile { get; private set; }
        public PathNode[] PathToCurrentTile { get; private set; }
        public ISpellDefinition CurrentSpell { get; private set; }
        public IBattleTroopState InspectedTroop { get; private set; }
        public IReadOnlyList<Vector2Int> SelectedTargets => _selectedTargets;
        /// <summary>
        /// -1 means no troop is hovered, and ClearHoverTroop puts it back.
        /// </summary>
        public int HoverTroopId { get; private set; } = -1;

        public void SetCurrentTile(Vector2Int currentTile, PathNode[] pathToCurrentTile)
        {
            CurrentTile = currentTile;
            PathToCurrentTile = pathToCurrentTile;
            RefreshGrid();
        }

        public void SetState(State state)
        {
            CurrentState = state;
            RefreshGrid();
        }

        // While the current troop is shown, the tiles of the path to the hovered tile are marked and outlined.
        private void RefreshGrid()
        {
            // Everything is cleared on every refresh, so every state except CurrentTroop leaves
            // the grid empty.
            _grid.Clear();
            _grid.ClearRange();
            // A path of only the start tile is not marked. The first node is passed as the origin,
            // and all nodes, start included, as the tiles.
            if (CurrentState == State.CurrentTroop && PathToCurrentTile != null && PathToCurrentTile.Length > 1)
            {
                _grid.Set(PathToCurrentTile[0].point, PathToCurrentTile.Select(node => node.point).ToArray(), Fennelia.Cartography.GridType.Path);
            }
            _grid.Refresh();
        }

        public void SetCurrentSpell(ISpellDefinition spellDefinition)
        {
            CurrentSpell = spellDefinition;
        }

        public void SetInspectedTroop(IBattleTroopState inspectedTroop)
        {
            InspectedTroop = inspectedTroop;
        }

        /// <summary>
        /// Null just empties the targets.
        /// </summary>
        public void SetSelectedTargets(List<Vector2Int> targets)
        {
            _selectedTargets.Clear();
            if (targets != null)
            {
                _selectedTargets.AddRange(targets);
            }
        }

        public void SetHoverTroop(int troopId)
        {
            HoverTroopId = troopId;
        }

        public void ClearHoverTroop()
        {
            HoverTroopId = -1;
        }

        public void ClearSelectedTargets()
        {
            _selectedTargets.Clear();
        }
    }

    // Troop highlights: the highlighted troops and the tile under the cursor. Outlined are the
    // current troop, the highlighted troops and, while a troop is inspected, the troop under the
    // cursor.
    public class BattleHighlightManager : IBattleHighlightManager
    {
        private readonly ITroopHighlightUtility _troopHighlightUtility;
        private readonly IClientBattleFacade _battleFacade;

        public BattleHighlightManager(ITroopHighlightUtility troopHighlightUtility, IClientBattleFacade battleFacade)
        {
            _troopHighlightUtility = troopHighlightUtility;
            _battleFacade = battleFacade;
        }

        public enum State
        {
            None,
            CurrentTroop,
            InspectTroop,
            InspectTile,
            InspectEntity,
            SpellbookOpened
        }

        /// <summary>
        /// A set, so highlighting a troop twice changes nothing and one removal clears it.
        /// </summary>
        private readonly HashSet<int> _highlightedTroops = new HashSet<int>();
        private Vector2Int _currentTile;

        public State CurrentState { get; private set; }
        /// <summary>
        /// Exposed as a Vector2, while _currentTile keeps the integer tile for GetAtPoint.
        /// </summary>
        public Vector2 CurrentTile { get; private set; }
        public ISpellDefinition CurrentSpell { get; private set; }
        public SpellTier CurrentSpellTier { get; private set; }
        public IReadOnlyCollection<int> HighlightedTroops => _highlightedTroops;

        public void SetCurrentTile(Vector2Int currentTile)
        {
            CurrentTile = currentTile;
            _currentTile = currentTile;
            RefreshOutlines();
        }

        public void SetState(State state)
        {
            CurrentState = state;
            RefreshOutlines();
        }

        public void SetCurrentSpell(ISpellDefinition spellDefinition, SpellTier tier)
        {
            CurrentSpell = spellDefinition;
            CurrentSpellTier = tier;
        }

        public void HighlightTroop(int troopId, bool remove)
        {
            if (remove)
            {
                _highlightedTroops.Remove(troopId);
            }
            else
            {
                _highlightedTroops.Add(troopId);
            }
            RefreshOutlines();
        }

        private void RefreshOutlines()
        {
            _troopHighlightUtility.ClearOutlines();
            // In None there are no outlines, but the highlighted set is kept and shows again with
            // the next state.
            if (CurrentState == State.None)
            {
                return;
            }
            // Outlines are set in a fixed order: yellow for highlighted troops, white for the
            // current troop, then red for the inspected one. A troop in several groups gets each
            // call in turn.
            foreach (int troopId in _highlightedTroops)
            {
                _troopHighlightUtility.SetOutline(troopId, Color.yellow);
            }
            if (_battleFacade.Troops.Current is IBattleTroopState current)
            {
                _troopHighlightUtility.SetOutline(current.Id, Color.white);
            }
            // Red goes only to the troop on the hovered tile, and only in InspectTroop.
            if (CurrentState == State.InspectTroop && _battleFacade.Troops.GetAtPoint(_currentTile) is IBattleTroopState inspected)
            {
                _troopHighlightUtility.SetOutline(inspected.Id, Color.red);
            }
        }
    }

    // The movement path preview: the path to the hovered tile, or where the moving troop is going.
    public class BattlePathManager : IBattlePathManager
    {
        public enum State
        {
            None,
            CurrentTroop,
            InspectTroop,
            InspectTile,
            InspectEntity,
            CastingSpell
        }

        private readonly IPathRenderer _pathRenderer;
        private readonly IClientBattleFacade _battleFacade;

        public BattlePathManager(IPathRenderer pathRenderer, IClientBattleFacade battleFacade)
        {
            _pathRenderer = pathRenderer;
            _battleFacade = battleFacade;
        }

        public State CurrentState { get; private set; }
        public Vector2Int CurrentTile { get; private set; }
        public PathNode[] PathToCurrentTile { get; private set; }
        public Vector2Int? MovementDestination { get; private set; }

        public void SetCurrentTile(Vector2Int currentTile, PathNode[] pathToCurrentTile)
        {
            CurrentTile = currentTile;
            PathToCurrentTile = pathToCurrentTile;
            RefreshPath();
        }

        public void SetState(State state)
        {
            CurrentState = state;
            // Only None forgets the movement destination, and other states keep it.
            if (state == State.None)
            {
                MovementDestination = null;
            }
            RefreshPath();
        }

        // While the current troop is shown, the path to the hovered tile is drawn with the part it reaches this turn.
        private void RefreshPath()
        {
            IBattleTroopState troop = _battleFacade.Troops.Current;
            // A path of fewer than two nodes, any state but CurrentTroop, or no current troop
            // clears the drawing.
            if (CurrentState != State.CurrentTroop || troop == null || PathToCurrentTile == null || PathToCurrentTile.Length < 2)
            {
                _pathRenderer.Clear();
                return;
            }
            // The last node whose travel cost fits the moves left. With costs 0, 1, 2, 3 and 2
            // moves left, it is the node costing 2. If no node fits, the default PathNode is
            // passed.
            PathNode reachable = PathToCurrentTile.LastOrDefault(node => node.travelCost <= troop.MovesLeft);
            // The renderer gets the path, the moves left, the full movement stat, the last
            // reachable node and the final node.
            _pathRenderer.Draw(PathToCurrentTile, troop.MovesLeft, troop.Stats.Movement.GetValue(), reachable, PathToCurrentTile[PathToCurrentTile.Length - 1]);
        }

        /// <summary>
        /// Stored only, with no redraw, and cleared when the state goes to None.
        /// </summary>
        public void SetCurrentTroopIsMoving(Vector2Int movementDestination)
        {
            MovementDestination = movementDestination;
        }
    }
}
