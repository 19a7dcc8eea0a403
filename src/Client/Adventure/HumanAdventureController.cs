using System;
using System.Collections.Generic;
using System.Linq;
using _6_GameLogicLayer.Battle.Client.PathRenderer;
using Fennelia.Cartography;
using Fennelia.Networking.Commands;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Grid;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    // The local player's control of the adventure map.
    public interface IHumanAdventureController
    {
        bool CanInteract { get; }
        bool CanEndTurn { get; }

        event Action<OnDeniedEntityInteractionPayload> OnDeniedEntityInteraction;
        event Action<DeniedMoveReason> OnDeniedMove;
        event Action<TradeInitiatedPayload> OnTradeInitiated;
        event Action<int> OnDestinationSet;

        void EnableController();
        void DisableController();
        bool TrySelectNextTown();
        bool TrySelectNextIdleCommander();
    }

    // Takes the local player's map input: a primary click on an own commander selects it, a click on
    // another tile (or a secondary click on any tile) sets the selected commander's destination and
    // shows its path, and a second click there, the move button or its key sends the move. Also
    // cycles the selection through the local team's commanders and towns. In gamepad mode it follows
    // what lies under the gamepad cursor, the crosshair in the middle of the screen, where Button South clicks
    // and whose tile's tooltip shows (expanded while Left Trigger is held); its D-pad Down opens the selected commander's gamepad troop screen.
    public class HumanAdventureController : IHumanAdventureController, IInitializable, ITickable, IDisposable
    {
        private readonly IClientAdventureFacade _facade;
        private readonly ISelectionHandler _selectionHandler;
        private readonly IInputManager _inputManager;
        private readonly ICartographyConverter _converter;
        private readonly ICameraLookup _cameraLookup;
        private readonly IPathRenderer _pathRenderer;
        private readonly IGrid _grid;
        private readonly IHUDActionSignals _actionSignals;
        private readonly IClientCommandProcessor _commandProcessor;
        [Zenject.InjectOptional] private SongsOfConquest.Client.Target.ILineTargetRenderer _targetLine;
        [Zenject.Inject] private GamepadHumanAdventureControllerModule _gamepadModule;
        [Zenject.Inject] private IFogRenderer _fogRenderer;
        [Zenject.Inject] private AdventureMenuSystem _menuSystem;
        [Zenject.Inject] private SongsOfConquest.Client.Adventure.Map.IAdventureTooltipManager _tooltipManager;
        // The crosshair's tile whose tooltip shows, and whether it shows expanded (Left Trigger held).
        private (Vector2Int Tile, bool Expanded)? _tooltipShown;
        private bool _enabled = true;
        // The own commander that a sent move takes to another of the team's commanders, to trade on arrival.
        private (int CommanderId, int TargetId)? _tradeOnArrival;

        public event Action<OnDeniedEntityInteractionPayload> OnDeniedEntityInteraction;
        public event Action<DeniedMoveReason> OnDeniedMove;
        public event Action<TradeInitiatedPayload> OnTradeInitiated;
        public event Action<int> OnDestinationSet;

        public HumanAdventureController(IClientAdventureFacade facade, ISelectionHandler selectionHandler, IInputManager inputManager,
            ICartographyConverter converter, ICameraLookup cameraLookup, IPathRenderer pathRenderer, IGrid grid,
            IHUDActionSignals actionSignals, IClientCommandProcessor commandProcessor)
        {
            _facade = facade;
            _selectionHandler = selectionHandler;
            _inputManager = inputManager;
            _converter = converter;
            _cameraLookup = cameraLookup;
            _pathRenderer = pathRenderer;
            _grid = grid;
            _actionSignals = actionSignals;
            _commandProcessor = commandProcessor;
        }

        public void Initialize()
        {
            _inputManager.Screen.Primary.OnClick += HandlePrimaryClick;
            _inputManager.Screen.Secondary.OnClick += HandleSecondaryClick;
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Adventure.MoveToDestination, HandleMoveToDestinationKey);
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Common.EndTurn, HandleEndTurnKey);
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Gamepad.AdventureSouthButton, HandleGamepadSouthButton);
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Adventure.NextCommander, HandleNextCommanderKey);
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Adventure.NextTown, HandleNextTownKey);
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Gamepad.OpenTroopHUD, HandleOpenTroopHUD);
            _actionSignals.OnMoveToDestination += MoveToDestination;
            _selectionHandler.OnCommanderChanged += HandleCommanderChanged;
            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
        }

        public void Dispose()
        {
            _inputManager.Screen.Primary.OnClick -= HandlePrimaryClick;
            _inputManager.Screen.Secondary.OnClick -= HandleSecondaryClick;
            _inputManager.Unregister(this);
            _actionSignals.OnMoveToDestination -= MoveToDestination;
            _selectionHandler.OnCommanderChanged -= HandleCommanderChanged;
            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
        }

        // The gamepad cursor's tile, what stands there, how much of it the local team has seen and whether the selected commander finds a way there.
        public void Tick()
        {
            if (_inputManager.CurrentInputMode != InputMode.Gamepad || !TryGetCrosshairTile(out Vector2Int tile))
            {
                ShowTooltip(null);
                return;
            }

            ShowTooltip((tile, _inputManager.IsKeyHeld(this, InputActions.Gamepad.ExpandTooltips)));

            int teamId = _facade.Teams.LocalTeamInControlId;
            byte fog = _fogRenderer.GetFog(tile.x, tile.y);
            ICommanderState commander = SelectedOwnCommander();
            _gamepadModule.SetHoverState(new AdventureHoverState
            {
                Tile = tile,
                MapEntity = _facade.MapEntities.GetAt(teamId, tile),
                Commander = _facade.Commanders.GetAtPoint(teamId, tile),
                FogMode = fog == 0 ? MapCellFogMode.Unrevealed : fog == 255 ? MapCellFogMode.Revealed : MapCellFogMode.Explored,
                DestinationReachable = commander == null || _facade.Level.TryGetShortestPathToPoints(commander.TeamId, commander.Position, new[] { tile }, out _, out _),
            });
        }

        // The crosshair's tile shows its tooltip in the HUD, or, while Left Trigger is held, its full tooltip at the tile.
        private void ShowTooltip((Vector2Int Tile, bool Expanded)? tooltip)
        {
            if (Nullable.Equals(tooltip, _tooltipShown))
            {
                return;
            }

            if (tooltip == null || !tooltip.Value.Expanded && _tooltipShown?.Expanded == true)
            {
                _tooltipManager.HideTileTooltip();
            }

            _tooltipShown = tooltip;
            if (tooltip?.Expanded == true)
            {
                _tooltipManager.ShowHoverTooltipForTile(tooltip.Value.Tile);
            }
            else if (tooltip != null)
            {
                _tooltipManager.ShowStaticTooltipForTile(tooltip.Value.Tile);
            }
        }

        // The HUD is the local team's while one of its teams is in control.
        public static bool CanLocalTeamUseHUD(IClientAdventureFacade facade)
        {
            return facade != null && facade.Teams.LocalTeamInControl != null;
        }

        public bool CanInteract => _enabled && CanLocalTeamUseHUD(_facade);

        public bool CanEndTurn => CanInteract;

        public void EnableController()
        {
            _enabled = true;
        }

        public void DisableController()
        {
            _enabled = false;
        }

        public bool TrySelectNextTown()
        {
            if (!CanInteract)
            {
                return false;
            }

            List<IMapEntity> towns = _facade.MapEntities
                .GetAllOwnedEntitiesWithinCategory(_facade.Teams.LocalTeamInControlId, MapEntityCategory.Town)
                .OrderBy(entity => entity.Id)
                .ToList();
            IMapEntity next = NextAfter(towns, _selectionHandler.SelectedMapEntity, entity => entity.Id);
            if (next == null)
            {
                return false;
            }

            _selectionHandler.Select(next, SelectionSource.HUD);
            return true;
        }

        public bool TrySelectNextIdleCommander()
        {
            if (!CanInteract)
            {
                return false;
            }

            List<ICommanderState> commanders = _facade.Commanders
                .GetForTeam(_facade.Teams.LocalTeamInControlId, true, false)
                .OrderBy(commander => commander.Id)
                .ToList();
            ICommanderState next = NextAfter(commanders, _selectionHandler.SelectedCommander, commander => commander.Id);
            if (next == null)
            {
                return false;
            }

            _selectionHandler.Select(next, SelectionSource.HUD);
            return true;
        }

        private void HandlePrimaryClick()
        {
            if (TryGetClickedTile(out Vector2Int tile))
            {
                SelectOrClickDestination(tile);
            }
        }

        // The gamepad's Button South does on the tile under the crosshair what a primary click does there.
        private void HandleGamepadSouthButton()
        {
            if (CanInteract && TryGetCrosshairTile(out Vector2Int tile))
            {
                SelectOrClickDestination(tile);
            }
        }

        // An own commander on the tile is selected; another tile is the selected commander's destination.
        private void SelectOrClickDestination(Vector2Int tile)
        {
            ICommanderState commander = _facade.Commanders.GetAtPoint(_facade.Teams.LocalTeamInControlId, tile);
            if (commander != null && commander.TeamId == _facade.Teams.LocalTeamInControlId)
            {
                _selectionHandler.Select(commander, SelectionSource.Unknown);
                return;
            }

            ClickDestination(tile);
        }

        private void HandleSecondaryClick()
        {
            if (TryGetClickedTile(out Vector2Int tile))
            {
                ClickDestination(tile);
            }
        }

        // The map tile under the pointer, while the controller takes input and the pointer is not over the HUD.
        private bool TryGetClickedTile(out Vector2Int tile)
        {
            tile = default;
            return CanInteract && !_inputManager.Screen.Primary.IsOverUI && TryGetTileAt(_inputManager.Screen.Primary.Position, out tile);
        }

        // The map tile under the gamepad crosshair, in the middle of the screen.
        private bool TryGetCrosshairTile(out Vector2Int tile)
        {
            return TryGetTileAt(new Vector2(_inputManager.Screen.Width / 2f, _inputManager.Screen.Height / 2f), out tile);
        }

        // The map tile at that point of the screen.
        private bool TryGetTileAt(Vector2 position, out Vector2Int tile)
        {
            tile = default;
            if (!_converter.Raycast(_cameraLookup.GetBrainCamera().ScreenPointToRay(new Vector3(position.x, position.y)), out Unity.Mathematics.int2 point, out _))
            {
                return false;
            }

            tile = point.ToVector2Int();
            return true;
        }

        // A second click on the shown destination sends the move; a click elsewhere sets the destination there.
        private void ClickDestination(Vector2Int tile)
        {
            ICommanderState commander = SelectedOwnCommander();
            if (commander == null)
            {
                return;
            }

            if (commander.Destination.HasDestination && commander.Destination.Point == tile)
            {
                _actionSignals.OnMoveToDestination.SafeInvoke();
                return;
            }

            SetDestination(commander, tile);
        }

        private ICommanderState SelectedOwnCommander()
        {
            ICommanderState commander = _selectionHandler.SelectedCommander;
            return commander != null && commander.IsAlive && commander.TeamId == _facade.Teams.LocalTeamInControlId ? commander : null;
        }

        // Shows the path to the tile with the part reachable this turn, marks it on the grid and reports the destination.
        private void SetDestination(ICommanderState commander, Vector2Int tile)
        {
            if (!TryGetPath(commander, tile, out PathNode[] path))
            {
                return;
            }

            commander.Destination.HasDestination = true;
            commander.Destination.Point = tile;
            PathNode reachable = path.LastOrDefault(node => node.travelCost <= commander.MovesLeft);
            _pathRenderer.Draw(path, commander.MovesLeft, commander.Stats.Movement.GetValue(), reachable, path[path.Length - 1]);
            _grid.Clear();
            _grid.ClearRange();
            _grid.Set(path[0].point, path.Select(node => node.point).ToArray(), GridType.Path);
            _grid.Refresh();
            // A destination that holds an enemy commander or a map object is the move's target: a line runs to it from the commander.
            _targetLine?.Clear();
            if (_facade.Commanders.GetAtPoint(commander.TeamId, tile) != null || _facade.MapEntities.GetAt(commander.TeamId, tile) != null)
            {
                _targetLine?.Draw(_converter.PointToWorld(commander.Position.ToInt2()).ToVector3(), _converter.PointToWorld(tile.ToInt2()).ToVector3());
            }
            OnDestinationSet?.Invoke(commander.Id);
        }

        private bool TryGetPath(ICommanderState commander, Vector2Int tile, out PathNode[] path)
        {
            path = null;
            if (!_facade.Level.IsPointWithinMapForTravel(tile) || tile == commander.Position
                || !_facade.Level.TryGetShortestPathToPoints(commander.TeamId, commander.Position, new[] { tile }, out _, out path))
            {
                OnDeniedMove?.Invoke(DeniedMoveReason.NoPath);
                return false;
            }

            return true;
        }

        private void HandleEndTurnKey()
        {
            if (CanEndTurn)
            {
                _actionSignals.TryToggleEndTurn.SafeInvoke();
            }
        }

        private void HandleNextCommanderKey()
        {
            TrySelectNextIdleCommander();
        }

        private void HandleNextTownKey()
        {
            TrySelectNextTown();
        }

        // The gamepad's D-pad Down opens the selected commander's gamepad troop screen.
        private void HandleOpenTroopHUD()
        {
            ICommanderState commander = SelectedOwnCommander();
            if (CanInteract && commander != null)
            {
                _menuSystem.ShowGamepadTroopManagementMenu(new TroopParentData(Common.TroopParentType.Commander, commander.Id));
            }
        }

        private void HandleMoveToDestinationKey()
        {
            if (CanInteract && SelectedOwnCommander() != null)
            {
                _actionSignals.OnMoveToDestination.SafeInvoke();
            }
        }

        // Sends the selected commander along its path to the destination; a move onto another of the
        // team's commanders ends beside it in a trade.
        private void MoveToDestination()
        {
            ICommanderState commander = SelectedOwnCommander();
            if (commander == null || !commander.Destination.HasDestination)
            {
                return;
            }

            Vector2Int destination = commander.Destination.Point;
            ClearDestination(commander);
            if (!CanInteract)
            {
                OnDeniedMove?.Invoke(DeniedMoveReason.NotYourTurn);
                return;
            }

            if (commander.MovesLeft <= 0)
            {
                OnDeniedMove?.Invoke(DeniedMoveReason.OutOfMoves);
                return;
            }

            if (!TryGetPath(commander, destination, out PathNode[] path))
            {
                return;
            }

            ICommanderState target = _facade.Commanders.GetAtPoint(commander.TeamId, destination);
            _tradeOnArrival = target != null && target.TeamId == commander.TeamId ? (commander.Id, target.Id) : ((int, int)?)null;
            if (_tradeOnArrival != null && path.Length == 2)
            {
                // Already beside it: the trade opens without a step.
                _tradeOnArrival = null;
                InitiateTrade(new TradeInitiatedPayload(commander.Id, target.Id));
                return;
            }

            // An ally's buildings are not the commander's to enter.
            IMapEntity entity = _facade.MapEntities.GetAt(commander.TeamId, destination);
            int owner = entity != null ? _facade.MapEntities.GetOwningTeamId(entity.Id) : -1;
            if (owner >= 0 && owner != commander.TeamId && _facade.Teams.IsInPartnership(owner, commander.TeamId))
            {
                OnDeniedEntityInteraction?.Invoke(new OnDeniedEntityInteractionPayload
                {
                    EntityId = entity.Id,
                    CommanderId = commander.Id,
                    LocalizedEntityName = entity.NameKey,
                    LocalizedMessage = "Adventure/Notification/CannotInteract",
                    UseSmallerNotification = true,
                });
                return;
            }

            _commandProcessor.SendRequest(new MoveCommanderCommand.Request(commander.Id, path.Skip(1).Select(node => node.point.ToVector2Int()).ToArray()));
        }

        private void ClearDestination(ICommanderState commander)
        {
            commander.Destination.HasDestination = false;
            _pathRenderer.Clear();
            _grid.Clear();
            _grid.ClearRange();
            _targetLine?.Clear();
        }

        private void HandleCommanderChanged(CommanderChangedPayload payload)
        {
            // The deselected commander keeps its destination; only its drawn path goes, and a selected one's shows.
            if (payload.DeselectedCommander != null && payload.DeselectedCommander.Destination.HasDestination)
            {
                _pathRenderer.Clear();
                _grid.Clear();
                _grid.ClearRange();
                _targetLine?.Clear();
            }
            if (payload.SelectedCommander != null && payload.SelectedCommander.Destination.HasDestination)
            {
                SetDestination(payload.SelectedCommander, payload.SelectedCommander.Destination.Point);
            }
        }

        // A move that ended beside the commander it was sent to opens the trade between the two.
        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            if (_tradeOnArrival == null || _tradeOnArrival.Value.CommanderId != payload.CommanderId)
            {
                return;
            }

            (int commanderId, int targetId) = _tradeOnArrival.Value;
            _tradeOnArrival = null;
            ICommanderState commander = _facade.Commanders.Get(commanderId);
            ICommanderState target = _facade.Commanders.Get(targetId);
            if (commander != null && target != null && Mathf.Abs(commander.Position.x - target.Position.x) <= 1 && Mathf.Abs(commander.Position.y - target.Position.y) <= 1)
            {
                InitiateTrade(new TradeInitiatedPayload(commanderId, targetId));
            }
        }

        public void InitiateTrade(TradeInitiatedPayload payload)
        {
            if (CanInteract)
            {
                OnTradeInitiated?.Invoke(payload);
            }
        }

        private static T NextAfter<T>(List<T> items, T current, Func<T, int> id) where T : class
        {
            if (items.Count == 0)
            {
                return null;
            }

            if (current == null)
            {
                return items[0];
            }

            int currentId = id(current);
            return items.FirstOrDefault(item => id(item) > currentId) ?? items[0];
        }
    }
}
