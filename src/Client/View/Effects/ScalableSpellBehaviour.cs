/*
 * Plays a spell whose main feedbacks can be centred among all targets, while the scalable
 * feedbacks appear at every target, one after another. Show gathers positions, optionally
 * recentres this object, then moves the original scalable feedbacks to the first target and spawns
 * copies for the rest. It then flips the child flippers and starts coroutines for playback,
 * damage, completion and destruction. Completion and destruction grow by _delayBetweenInstances
 * per target to cover the stagger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    public class ScalableSpellBehaviour : AbstractSpecialEffectBehaviour
    {
        [SerializeField] private float _delayBetweenInstances = 0.3f;
        [SerializeField] private float _delayBeforeScalableFeedbacks = 0.8f;
        /// <summary>
        /// When true, Show moves this object to the point
        /// CenteredSingleSpellBehaviour.CenterOfVectors returns for all target positions.
        /// </summary>
        [SerializeField] private bool _centerMainEffect = true;
        
        [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks _mainFeedbacks;
        [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks _scalableFeedbacks;
        
        private readonly List<MoreMountains.Feedbacks.MMFeedbacks> _scalableInstances = new();

        public override void Show(List<ISpecialEffectTarget> targets, bool isFlipped)
        {
            List<Vector3> worldPositions = GetWorldPositions(targets);

            if (_centerMainEffect)
            {
                // This runs before copies are spawned. Copies take explicit world positions, so
                // recentring does not displace them.
                transform.position = CenteredSingleSpellBehaviour.CenterOfVectors(worldPositions);
            }
            
            // Copies must exist before the flippers are collected, so that they are flipped too.
            AddAdditionalInstances(worldPositions);

            var flippers = GetComponentsInChildren<AbstractSpecialEffectFlipper>();
            Flip(isFlipped, flippers);
            
            StartCoroutine(PlayFeedbackRoutine());

            if (_useDamageTrigger)
            {
                StartCoroutine(OnDamageRoutine(targets));
            }
            
            // Example: with 4 targets and 0.3 s, both delays grow by 1.2 s.
            StartCoroutine(OnCompleteRoutine(_duration + (_delayBetweenInstances * targets.Count)));
            StartCoroutine(DestroyRoutine(_destroyDelay + (_delayBetweenInstances * targets.Count)));
        }

        private List<Vector3> GetWorldPositions(List<ISpecialEffectTarget> targets)
        {
            List<Vector3> worldPositions = new List<Vector3>();
            foreach(var target in targets)
            {
                // A zero WorldPosition counts as unset and falls back to the feet node.
                if(target.WorldPosition != Vector3.zero)
                {
                    worldPositions.Add(target.WorldPosition);
                    continue;
                }
                
                worldPositions.Add(target.CharacterNodes.FeetNode.position);
            }
            
            return worldPositions;
        }

        private void AddAdditionalInstances(List<Vector3> worldPositions)
        {
            for (int i = 0; i < worldPositions.Count; i++)
            {
                // Only the original scalable feedbacks moves to the first target, so the main
                // effect stays where centring put it. N positions give N − 1 copies.
                if (i == 0)
                {
                    _scalableFeedbacks.transform.position = worldPositions[i];
                    continue;
                }
                
                // Each copy keeps its world position and becomes a child of this object.
                var feedback = Instantiate(_scalableFeedbacks, worldPositions[i], Quaternion.identity, transform);
                _scalableInstances.Add(feedback);
            }
        }
        
        private IEnumerator OnDamageRoutine(List<ISpecialEffectTarget> targets)
        {
            // The extra wait makes target k hit at _damageTriggerDelay +
            // _delayBeforeScalableFeedbacks + k·_delayBetweenInstances. With a zero trigger delay,
            // each hit coincides with the scalable feedback playing at that target.
            yield return new WaitForSeconds(_damageTriggerDelay);
            yield return new WaitForSeconds(_delayBeforeScalableFeedbacks);
            
            foreach (var target in targets)
            {
                OnDamage?.SafeInvoke(target);
                yield return new WaitForSeconds(_delayBetweenInstances);
            }
        }

        private IEnumerator PlayFeedbackRoutine()
        {
            // With the defaults and 3 targets, the main feedbacks play at 0 s, the original
            // scalable at 0.8 s and the copies at 1.1 and 1.4 s.
            _mainFeedbacks.PlayFeedbacks();
            
            yield return new WaitForSeconds(_delayBeforeScalableFeedbacks);

            _scalableFeedbacks.PlayFeedbacks();
            
            for (int i = 0; i < _scalableInstances.Count; i++)
            {
                var instance = _scalableInstances[i];
                yield return new WaitForSeconds(_delayBetweenInstances);
                instance.PlayFeedbacks();
            }
        }
    }
}
