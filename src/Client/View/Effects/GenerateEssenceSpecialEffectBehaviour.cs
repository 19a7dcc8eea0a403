/*
 * Shows essence generation on a single troop. Each of five essence types has its own particle
 * system, which is enabled only when the troop holds a positive amount of that essence. Its first
 * burst repeats once per point, and its external forces are limited to the layer of the target's
 * team. The feedbacks are then initialised, flipped, placed or parented at a chosen character
 * node, and played. A damage callback is optionally scheduled, and destruction and completion are
 * scheduled only when the effect is not looping.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

#nullable enable
namespace SongsOfConquest.Client.View.Effects
{
    [RequireComponent(typeof(MMFeedbacks))]
    public class GenerateEssenceSpecialEffectBehaviour : AbstractSpecialEffectBehaviour
    {
        [SerializeField]
        private MMFeedbacks _mmFeedbacks = default!;
        [SerializeField]
        private CharacterEffectNode _characterEffectNode = CharacterEffectNode.Root;

        /// <summary>
        /// When true, the effect becomes a child of the chosen node; otherwise it only copies that
        /// node's position.
        /// </summary>
        [SerializeField]
        private bool _parentUnderNode;
        
        [SerializeField]
        private ParticleSystem _orderParticles = default!;
        [SerializeField]
        private ParticleSystem _creationParticles = default!;
        [SerializeField]
        private ParticleSystem _chaosParticles = default!;
        [SerializeField]
        private ParticleSystem _arcanaParticles = default!;
        [SerializeField]
        private ParticleSystem _destructionParticles = default!;
        
        [SerializeField]
        private string _defenderLayer = default!;
        [SerializeField]
        private string _attackerLayer = default!;

        [Inject] 
        private IClientBattleFacade _battleFacade = default!;

        public override void Show(List<ISpecialEffectTarget> targets, bool isFlipped)
        {
            // Only the first target is used; an empty list throws.
            var target = targets[0];
            Show(target, isFlipped);
        }
        
        public override void Show(ISpecialEffectTarget target, bool isFlipped)
        {
            // The target counts as the attacker when its team id equals the attacking team's id,
            // and it counts as the defender otherwise.
            var isAttacker = target.EffectTeamId == ((ICommonBattleTeamFacade)_battleFacade.Teams).AttackingTeam.Id;
            var defenderLayer = LayerMask.NameToLayer(_defenderLayer);
            var attackerLayer = LayerMask.NameToLayer(_attackerLayer);

            // Turns a layer index into a one-bit mask, e.g. layer 9 gives 1 << 9 = 512.
            var targetLayer = isAttacker ? (1 << attackerLayer) : (1 << defenderLayer);

            IBattleTroopState troop = _battleFacade.Troops.Get(target.TargetId);

            // The same steps repeat for every essence type. The system is active only for a
            // positive amount, the burst cycle count equals the amount clamped at 0 (3 Order
            // essence gives 3 cycles), and the force mask is the team layer.
            _orderParticles.gameObject.SetActive(troop.Stats.Essences.GetValue(EssenceType.Order) > 0);
            ParticleSystem.Burst orderBurst = _orderParticles.emission.GetBurst(0);
            orderBurst.cycleCount = Mathf.Max(0, troop.Stats.Essences.GetValue(EssenceType.Order));
            // Burst is a struct copy, so it has to be written back with SetBurst. The
            // externalForces module, by contrast, applies changes made through its local variable
            // directly to the particle system.
            _orderParticles.emission.SetBurst(0, orderBurst);
            var orderFields = _orderParticles.externalForces;
            orderFields.influenceMask = targetLayer;
            
            _creationParticles.gameObject.SetActive(troop.Stats.Essences.GetValue(EssenceType.Creation) > 0);
            ParticleSystem.Burst creationBurst = _creationParticles.emission.GetBurst(0);
            creationBurst.cycleCount = Mathf.Max(0, troop.Stats.Essences.GetValue(EssenceType.Creation));
            _creationParticles.emission.SetBurst(0, creationBurst);
            var creationFields = _creationParticles.externalForces;
            creationFields.influenceMask = targetLayer;
            
            _chaosParticles.gameObject.SetActive(troop.Stats.Essences.GetValue(EssenceType.Chaos) > 0);
            ParticleSystem.Burst chaosBurst = _chaosParticles.emission.GetBurst(0);
            chaosBurst.cycleCount = Mathf.Max(0, troop.Stats.Essences.GetValue(EssenceType.Chaos));
            _chaosParticles.emission.SetBurst(0, chaosBurst);
            var chaosFields = _chaosParticles.externalForces;
            chaosFields.influenceMask = targetLayer;
            
            _arcanaParticles.gameObject.SetActive(troop.Stats.Essences.GetValue(EssenceType.Arcana) > 0);
            ParticleSystem.Burst arcanaBurst = _arcanaParticles.emission.GetBurst(0);
            arcanaBurst.cycleCount = Mathf.Max(0, troop.Stats.Essences.GetValue(EssenceType.Arcana));
            _arcanaParticles.emission.SetBurst(0, arcanaBurst);
            var arcanaFields = _arcanaParticles.externalForces;
            arcanaFields.influenceMask = targetLayer;
            
            _destructionParticles.gameObject.SetActive(troop.Stats.Essences.GetValue(EssenceType.Destruction) > 0);
            ParticleSystem.Burst destructionBurst = _destructionParticles.emission.GetBurst(0);
            destructionBurst.cycleCount = Mathf.Max(0, troop.Stats.Essences.GetValue(EssenceType.Destruction));
            _destructionParticles.emission.SetBurst(0, destructionBurst);
            var destructionFields = _destructionParticles.externalForces;
            destructionFields.influenceMask = targetLayer;
            
            // Order matters: initialise, flip, then position, so the feedbacks play at the final
            // position of this object.
            InitFeedbacks(target);
            Flip(isFlipped, _flippables);
            SetParentAndPosition(target);
            _mmFeedbacks.PlayFeedbacks(transform.position);

            if (_useDamageTrigger)
            {
                StartCoroutine(DelayOnHitRoutine(_damageTriggerDelay, target));
            }

            // Looping effects get no destroy or completion timer here and stay running.
            if (!_isLooping)
            {
                StartCoroutine(DestroyRoutine(_destroyDelay));
                StartCoroutine(OnCompleteRoutine(_duration));
            }
        }

        /// <summary>
        /// With a WorldTransform, the feedbacks are initialised against the target's GameObject.
        /// Otherwise this object moves to WorldPosition and is used instead.
        /// </summary>
        private void InitFeedbacks(ISpecialEffectTarget target)
        {
            if (target.WorldTransform != null)
            {
                _mmFeedbacks.Initialization(target.WorldTransform?.MonoTransform.gameObject);
                return;
            }
            transform.position = target.WorldPosition;
            _mmFeedbacks.Initialization(gameObject);
        }

        /// <summary>
        /// A Root node, or a node that is not found, falls back to the default placement. Extra
        /// positioner children are moved to their own nodes, and nodes that are not found are
        /// skipped.
        /// </summary>
        private void SetParentAndPosition(ISpecialEffectTarget target)
        {
            if (_characterEffectNode == CharacterEffectNode.Root)
            {
                SetDefaultParentAndPosition(target);
            }
            else
            {
                Transform? node = GetNodeTransform(target, _characterEffectNode);
                if (node != null)
                {
                    ParentOrPosition(node);
                }
                else
                {
                    SetDefaultParentAndPosition(target);
                }
            }

            foreach (CharacterEffectNodePositioner characterEffectNodePositioner in _characterEffectNodePositioners)
            {
                Transform? node = GetNodeTransform(target, characterEffectNodePositioner.CharacterEffectNode);
                if (node != null)
                {
                    characterEffectNodePositioner.transform.position = node.position;
                }
            }
        }

        /// <summary>
        /// Prefers a child tagged "EffectNode", then the target's transform, both through
        /// ParentOrPosition. Without a WorldTransform it only sets WorldPosition and logs an error
        /// when that is zero.
        /// </summary>
        private void SetDefaultParentAndPosition(ISpecialEffectTarget target)
        {
            if (target.WorldTransform != null)
            {
                Transform defaultParent = target.WorldTransform.MonoTransform.FindChildWithTag("EffectNode");
                if (defaultParent != null)
                {
                    ParentOrPosition(defaultParent);
                }
                else
                {
                    ParentOrPosition(target.WorldTransform.MonoTransform);
                }
            }
            else
            {
                transform.position = target.WorldPosition;
                if (target.WorldPosition == Vector3.zero)
                {
                    Debug.LogError("Positioning effect at vector3.zero, this should probably have a better position");
                }
            }
        }

        /// <summary>
        /// Either reparents this object under the node and calls Reset on its transform, or copies
        /// the node's world position shifted 0.01 along negative z.
        /// </summary>
        private void ParentOrPosition(Transform parent)
        {
            if (_parentUnderNode)
            {
                transform.SetParent(parent);
                transform.Reset();
            }
            else
            {
                var position = parent.position;
                position.z -= .01f;
                transform.position = position;
            }
        }
        
        public override void Hide()
        {
            // Stops the feedbacks before the base teardown runs.
            _mmFeedbacks.StopFeedbacks();
            base.Hide();
        }

    }
}
