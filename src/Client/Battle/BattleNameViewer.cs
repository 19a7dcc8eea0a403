/*
 * Keeps the troop name labels in line with the battle. Initialize spawns every label and
 * subscribes to damage. Each damage event throws away all labels and spawns them again from the
 * current troop states. Dispose unsubscribes before the base class releases the labels.
 */
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    // The name labels over the battlefield's troops: one per living troop, over its figure, in its
    // team's colour.
    public class BattleNameViewer : AbstractNameViewer
    {
        private readonly IClientBattleFacade _battleFacade;
        private readonly IBattleViewManager _views;

        public BattleNameViewer(Canvas canvas, IUIPool<INameView> pool, IClientBattleFacade battleFacade, IBattleViewManager views) : base(canvas, pool, false)
        {
            _battleFacade = battleFacade;
            _views = views;
        }

        public override void Initialize()
        {
            SpawnAll();
            _battleFacade.Commands.OnDamage += HandleDamage;
        }

        public override void Dispose()
        {
            _battleFacade.Commands.OnDamage -= HandleDamage;
            base.Dispose();
        }

        // A struck troop's label shows its new size; a dead troop's goes.
        private void HandleDamage(OnDamagePayload payload)
        {
            // The whole set is rebuilt rather than one label, so sizes change and dead troops lose
            // their labels. The cost grows with the number of troops.
            DespawnAll();
            SpawnAll();
        }

        protected override void SpawnAll()
        {
            foreach (IBattleTroopState troop in _battleFacade.Troops.All)
            {
                // A troop with no view, or a view that is not a Component, gets no label even
                // while alive.
                if (troop.GetIsAlive() && _views.GetTroopView(troop.Id) is Component figure)
                {
                    SpawnName(troop.Id, _battleFacade.Troops.GetName(troop.Id, troop.Stats.Size), figure.transform, false, _battleFacade.Teams.Get(troop.TeamId).Colors.Primary);
                }
            }
        }
    }
}
