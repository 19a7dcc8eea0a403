using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;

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

    // Holds whether the controller takes input, and cycles the selection through the local team's
    // commanders and towns.
    public class HumanAdventureController : IHumanAdventureController
    {
        private readonly IClientAdventureFacade _facade;
        private readonly ISelectionHandler _selectionHandler;
        private bool _enabled = true;

        public event Action<OnDeniedEntityInteractionPayload> OnDeniedEntityInteraction;
        public event Action<DeniedMoveReason> OnDeniedMove;
        public event Action<TradeInitiatedPayload> OnTradeInitiated;
        public event Action<int> OnDestinationSet;

        public HumanAdventureController(IClientAdventureFacade facade, ISelectionHandler selectionHandler)
        {
            _facade = facade;
            _selectionHandler = selectionHandler;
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

        // Reports a move order that could not be carried out.
        public void DenyMove(DeniedMoveReason reason)
        {
            OnDeniedMove?.Invoke(reason);
        }

        public void DenyEntityInteraction(OnDeniedEntityInteractionPayload payload)
        {
            OnDeniedEntityInteraction?.Invoke(payload);
        }

        public void InitiateTrade(TradeInitiatedPayload payload)
        {
            if (CanInteract)
            {
                OnTradeInitiated?.Invoke(payload);
            }
        }

        public void SetDestination(int commanderId)
        {
            OnDestinationSet?.Invoke(commanderId);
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
