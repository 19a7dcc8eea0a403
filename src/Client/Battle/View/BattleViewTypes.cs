using System;
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.View
{
    /// <summary>
    /// What a troop's figure is doing. Idling is the same as Idle and MarchingTowardsDestination
    /// the same as Moving.
    /// </summary>
    public enum BattleTroopViewStateType
    {
        Idle,
        Idling = Idle,
        Moving,
        MarchingTowardsDestination = Moving,
        Influencing
    }

    /// <summary>
    /// A troop's figure on the battlefield, which effects can be played on.
    /// </summary>
    public interface IBattleTroopView : ISpecialEffectTarget
    {
        ITransform ContainerTransform { get; }
        BattleTroopViewStateType LatestViewState { get; }
        IBattleTroopState TroopState { get; }
    }

    /// <summary>
    /// The figures of the battle's troops, by troop id; null for a troop without one.
    /// </summary>
    public interface IBattleViewManager
    {
        IBattleTroopView GetTroopView(int troopId);
    }

    /// <summary>
    /// The preview of what attacking the hovered troop would do, or why it cannot be attacked.
    /// </summary>
    public interface IBattleDamagePreview
    {
        void Show(IBattleTroopState target, List<IBattleTroopState> enemiesWithinMeleeReach);
        void ShowCannotUseRangedWhenNextToEnemy(IBattleTroopState target);
        void ShowReloading(IBattleTroopState target);
        void Hide();
    }

    /// <summary>
    /// The markers shown on the troops an attack would hit.
    /// </summary>
    public interface IBattleAttackPreviewHandler
    {
        void Hide();
    }

    /// <summary>
    /// Which battle effect plays for a ground type, by the ground's effect key.
    /// </summary>
    public interface IGroundSpecialEffectMappings
    {
        BattleSpecialEffectType GetBattleEffect(string groundEffectKey);
    }

    /// <summary>
    /// Battle events for the battle view: each troop hit, with the outcome for the local team as
    /// far as it is known when the hit arrives (Undecided until the battle's result is in).
    /// </summary>
    public class BattleSignals : IInitializable, IDisposable
    {
        private readonly IClientBattleFacade _battleFacade;
        private BattleOutcome _outcome = BattleOutcome.Undecided;

        public BattleSignals(IClientBattleFacade battleFacade)
        {
            _battleFacade = battleFacade;
        }

        public event Action<DamagePayload> OnTroopDamage;

        public void Initialize()
        {
            _battleFacade.Commands.OnDamage += HandleDamage;
            _battleFacade.Commands.OnBattleResult += HandleBattleResult;
        }

        public void Dispose()
        {
            _battleFacade.Commands.OnDamage -= HandleDamage;
            _battleFacade.Commands.OnBattleResult -= HandleBattleResult;
        }

        private void HandleDamage(OnDamagePayload payload)
        {
            if (payload.TargetIsMapEntity || payload.Result == null)
            {
                return;
            }
            OnTroopDamage?.Invoke(new DamagePayload { DamagedTroopId = payload.Result.StateId, BattleOutcome = _outcome });
        }

        private void HandleBattleResult(IBattleResult result)
        {
            var local = result.Statistics.Attacker.TeamId == _battleFacade.Teams.LocalTeamIdInControl
                ? result.Statistics.Attacker : result.Statistics.Defender;
            _outcome = local.Outcome;
        }
    }

    /// <summary>
    /// The tile cursor steered with a gamepad in battle.
    /// </summary>
    public class BattleGamepadTileCursor : MonoBehaviour
    {
        /// <summary>
        /// Hides the cursor at once, whatever it was showing.
        /// </summary>
        public void ForceHide()
        {
            gameObject.SetActive(false);
        }
    }
}
