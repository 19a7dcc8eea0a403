/*
 * Shows a chain lightning spell. A first effect plays on the original target, then a line and a
 * hit effect hop from troop to troop along the chain, while Atmosphere.time is driven to 0 and
 * back. Show reads the chain length from the current commander's highest available tier of the
 * spell and computes the chained troops from battle state. It maps those troops to their views,
 * then places and plays the first-hit feedbacks. It then starts coroutines for the atmosphere, the
 * first hit's damage, destruction, completion and the chain hops. _atmosphereStartTIme and
 * _targetCount are written in Show before AnimateTimeOfDay starts, and that coroutine reads them.
 */
using System.Collections;
using System.Collections.Generic;
using Fennelia.AtmosphereNS;
using MoreMountains.Feedbacks;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Battle.Animations;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias;
using UnityEngine;
using Zenject;

#nullable enable
namespace SongsOfConquest.Client.View.Effects
{
    [RequireComponent(typeof(MMFeedbacks))]
    public class ChainLightningEffectBehaviour : AbstractSpecialEffectBehaviour
    {
        [SerializeField]
        private CharacterEffectNode _firstTroopNode = CharacterEffectNode.Feet;
        [SerializeField]
        private MMFeedbacks _firstTroopMMFeedbacks = default!;
        [SerializeField]
        private float _lineRendererLifetime = .2f;
        
        [Header("Effects that will be added for each additional troop")]
        [SerializeField]
        private float _delayBetweenHits;
        [SerializeField]
        private MMFeedbacks _targetEffectOriginal = default!;
        [SerializeField]
        private LineRenderer _lineRendererOriginal = default!;

        [Header("TimeOfDay")]
        [SerializeField]
        private float _fadeAtmosphereInDuration = .05f;
        [SerializeField]
        private float _fadeAtmosphereOutDuration = .05f;
        [SerializeField]
        private float _atmosphereDuration = .2f;
        [SerializeField]
        private float _atmosphereDurationForEachNewTarget = .1f;

        [Inject] 
        private IClientBattleFacade _battleFacade = default!;
        [Inject] 
        private IBattleViewManager _viewManager = default!;
        [Inject] 
        private ISpellsLookup _spellsLookup = default!;
        [Inject] 
        private IBacteriaLookup _bacteriaLookup = default!;

        /// <summary>
        /// The Atmosphere.time value when Show ran, faded back to and restored at the end of
        /// AnimateTimeOfDay.
        /// </summary>
        private float _atmosphereStartTIme;
        /// <summary>
        /// Number of chained troops, which lengthens how long the atmosphere holds at time 0.
        /// </summary>
        private int _targetCount;

        public override void Show(List<ISpecialEffectTarget> targets, bool isFlipped)
        {
            _atmosphereStartTIme = Atmosphere.time;

            // Only the first entry is used; the chained troops are computed from battle state
            // rather than taken from the list. An empty list throws here.
            var originalTarget = targets[0];
            
            var originalTargetState = _battleFacade.Troops.Get(originalTarget.TargetId);

            // Both templates are parked 100 units left of the origin. The line template is only
            // cloned and never placed itself, while the target-effect template is moved onto the
            // first hop in AddChainEffects.
            _targetEffectOriginal.transform.position = Vector3.left * 100f;
            _lineRendererOriginal.transform.position = Vector3.left * 100f;
            
            SpellTier spellTier = _spellsLookup.GetSpellDefinition(SpellTypes.ChainLightning).GetHighestAvailableTier(_battleFacade.Commanders.Current);
            
            // Defaults to 1 when no bacteria of the tier has the ApplyAbilityToTargetCount effect.
            // The first matching bacteria sets the count and the loop stops there.
            var numChained = 1;
            foreach (SpellBacteria spellBacteria in spellTier.Bacterias)
            {
                BacteriaInformation information = _bacteriaLookup.GetInformation(spellBacteria.BacteriaType);
                if (information.CustomEffectData.CustomEffect != GenericBacteriaCustomEffect.ApplyAbilityToTargetCount)
                {
                    continue;
                }

                numChained = information.CustomEffectData.SecondaryCustomEffectValue;
                break;
            }

            // Chained troops are looked up from the original target's battle state with the count
            // found above, then turned into troop views that serve as effect targets.
            var chainSurroundingTargets = AttackChainFromTargetCommand.GetChainTargets(originalTargetState, _battleFacade, numChained);
            var chainSurroundingSpecialEffectTargets = new List<ISpecialEffectTarget>();

            for (var i = 0; i < chainSurroundingTargets.Count; i++)
            {
                var surroundingTarget = chainSurroundingTargets[i];
                IBattleTroopView target = _viewManager.GetTroopView(surroundingTarget.Id);
                chainSurroundingSpecialEffectTargets.Add(target);
            }

            _targetCount = chainSurroundingTargets.Count;
            
            InitFeedbacks(originalTarget);
            Flip(isFlipped, _flippables);
            PositionTarget(originalTarget);
            
            StartCoroutine(AnimateTimeOfDay());
            // PositionTarget has just moved this object, so the first-hit feedbacks play at the
            // chosen node.
            _firstTroopMMFeedbacks.PlayFeedbacks(transform.position);

            StartCoroutine(DelayOnHitRoutine(_damageTriggerDelay, originalTarget));
            StartCoroutine(DestroyRoutine(_destroyDelay));
            StartCoroutine(OnCompleteRoutine(_duration));

            StartCoroutine(AddChainEffects(chainSurroundingSpecialEffectTargets));
        }

        /// <summary>
        /// Runs in three phases: a lerp from the start time to 0 over _fadeAtmosphereInDuration, a
        /// hold, and a lerp back over _fadeAtmosphereOutDuration. The fraction is taken before
        /// journey advances, so the first frame uses 0. Each loop exits before reaching fraction 1,
        /// which is why the final value is assigned explicitly after it.
        /// </summary>
        private IEnumerator AnimateTimeOfDay()
        {
            var journey = 0f;
            while (journey < _fadeAtmosphereInDuration)
            {
                var fraction = Mathf.Clamp01(journey / _fadeAtmosphereInDuration);
                journey += Time.deltaTime;

                Atmosphere.time = Mathf.Lerp(_atmosphereStartTIme, 0f, fraction);
                yield return null;
            }
            
            Atmosphere.time = 0f;
            // The hold lasts _atmosphereDuration plus a per-target extra, e.g. 0.2 + 0.1 * 3 = 0.5
            // seconds for 3 chained troops. It is measured in real time, unlike the fades, which
            // advance by Time.deltaTime.
            yield return new WaitForSecondsRealtime(_atmosphereDuration + _atmosphereDurationForEachNewTarget * _targetCount);
            
            journey = 0f;
            while (journey < _fadeAtmosphereOutDuration)
            {
                var fraction = Mathf.Clamp01(journey / _fadeAtmosphereOutDuration);
                journey += Time.deltaTime;
                
                Atmosphere.time = Mathf.Lerp(0f, _atmosphereStartTIme, fraction);
                yield return null;
            }
            
            Atmosphere.time = _atmosphereStartTIme;
        }

        /// <summary>
        /// Each step waits _delayBetweenHits in real time, draws a line between the torsos of
        /// entries i and i + 1, plays a hit effect on entry i + 1 and raises OnDamage for it. N
        /// entries give N - 1 hops, and entry 0 gets no hit or damage from this routine. The final
        /// pass only waits and then breaks; with zero or one entries no hop happens.
        /// </summary>
        private IEnumerator AddChainEffects(List<ISpecialEffectTarget> nearbyTargets)
        {
            for (var i = 0; i < nearbyTargets.Count; i++)
            {
                yield return new WaitForSecondsRealtime(_delayBetweenHits);
                
                if(i + 1 >= nearbyTargets.Count)
                {
                    break;
                }
                
                ISpecialEffectTarget currentTarget = nearbyTargets[i];
                ISpecialEffectTarget nextTarget = nearbyTargets[i + 1];

                // A fresh line is cloned for every hop; the index argument is not used by GetLine.
                LineRenderer lineRenderer = GetLine(i);
                Transform startNode = GetNodeTransform(currentTarget, AbstractSpecialEffectBehaviour.CharacterEffectNode.Torso);
                Transform targetNode = GetNodeTransform(nextTarget, AbstractSpecialEffectBehaviour.CharacterEffectNode.Torso);
                
                lineRenderer.SetPosition(0, startNode.position);
                lineRenderer.SetPosition(1, targetNode.position);

                MMFeedbacks targetEffect = GetTargetEffect(i);
                // The hit effect is initialised with the struck troop's GameObject before being
                // moved to its torso node and played.
                targetEffect.Initialization(nextTarget.WorldTransform.MonoTransform.gameObject);
                targetEffect.transform.position = targetNode.position;
                targetEffect.PlayFeedbacks();

                OnDamage.SafeInvoke(nextTarget);
            }
        }

        /// <summary>
        /// Index 0 reuses the parked template; later hops clone it under this object. Clones are
        /// not tracked anywhere else here.
        /// </summary>
        private MMFeedbacks GetTargetEffect(int index)
        {
            if (index == 0)
            {
                return _targetEffectOriginal;
            }
            
            return Instantiate(_targetEffectOriginal, transform);
        }

        private LineRenderer GetLine(int index)
        {
            // The line is moved to the origin while its endpoints are set through SetPosition.
            // Destroy here targets the LineRenderer component after _lineRendererLifetime seconds,
            // not its GameObject.
            LineRenderer lineRenderer = Instantiate(_lineRendererOriginal, transform);
            
            lineRenderer.transform.position = Vector3.zero;
            Destroy(lineRenderer, _lineRendererLifetime);
            
            return lineRenderer;
        }
        
        /// <summary>
        /// With a WorldTransform, the feedbacks are initialised against the target's GameObject.
        /// Otherwise this object is first moved to WorldPosition and initialised against itself.
        /// </summary>
        private void InitFeedbacks(ISpecialEffectTarget target)
        {
            if (target.WorldTransform != null)
            {
                _firstTroopMMFeedbacks.Initialization(target.WorldTransform?.MonoTransform.gameObject);
                return;
            }
            transform.position = target.WorldPosition;
            _firstTroopMMFeedbacks.Initialization(gameObject);
        }

        /// <summary>
        /// A Root node, or a node that is not found, falls back to SetDefaultParentAndPosition.
        /// Each extra positioner child is then moved to its own node, and nodes that are not found
        /// are skipped.
        /// </summary>
        private void PositionTarget(ISpecialEffectTarget target)
        {
            if (_firstTroopNode == CharacterEffectNode.Root)
            {
                SetDefaultParentAndPosition(target);
            }
            else
            {
                Transform? node = GetNodeTransform(target, _firstTroopNode);
                if (node != null)
                {
                    transform.position = node.position;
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
        /// Prefers a child tagged "EffectNode", then the target's own transform. Without a
        /// WorldTransform it uses WorldPosition and logs an error if that is zero. It only sets the
        /// position and never changes the parent.
        /// </summary>
        private void SetDefaultParentAndPosition(ISpecialEffectTarget target)
        {
            if (target.WorldTransform != null)
            {
                Transform defaultParent = target.WorldTransform.MonoTransform.FindChildWithTag("EffectNode");
                if (defaultParent != null)
                {
                    transform.position = defaultParent.position;
                }
                else
                {
                    transform.position = target.WorldTransform.MonoTransform.position;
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

        public override void Hide()
        {
            // Stops the first-hit feedbacks before the base teardown runs.
            _firstTroopMMFeedbacks.StopFeedbacks();
            base.Hide();
        }
    }
}
