/*
 * Plays a spell that moves itself to the first target, spawns a copy of the scalable feedbacks at
 * each further target, and plays them staggered. Show gathers positions, creates copies, flips the
 * child flippers, and starts coroutines for playback, damage, completion and destruction.
 * Completion and destruction are pushed back by _delayBetweenInstances per target so the staggered
 * chain fits inside them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Client.View.Effects
{
    public class PhoenixSpellBehaviour : AbstractSpecialEffectBehaviour
    {
        [SerializeField] private float _delayBetweenInstances = 0.3f;
        [SerializeField] private float _delayBeforeScalableFeedbacks = 0.8f;
        
        [FormerlySerializedAs("_mmFeedbacks")]
        [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks _mainFeedbacks;
        [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks _scalableFeedbacks;
        
        private readonly List<MoreMountains.Feedbacks.MMFeedbacks> _scalableInstances = new();

        public override void Show(List<ISpecialEffectTarget> targets, bool isFlipped)
        {
            List<Vector3> worldPositions = GetWorldPositions(targets);
            // Copies must exist before the flippers are collected below, so that they are flipped
            // too.
            AddAdditionalInstances(worldPositions);

            var flippers = GetComponentsInChildren<AbstractSpecialEffectFlipper>();
            Flip(isFlipped, flippers);
            
            StartCoroutine(PlayFeedbackRoutine());

            if (_useDamageTrigger)
            {
                StartCoroutine(OnDamageRoutine(targets));
            }
            
            // With 3 targets and a 0.3 s delay, completion comes at _duration + 0.9 s and
            // destruction at _destroyDelay + 0.9 s. With no targets, both keep their base delays.
            StartCoroutine(OnCompleteRoutine(_duration + (_delayBetweenInstances * targets.Count)));
            StartCoroutine(DestroyRoutine(_destroyDelay + (_delayBetweenInstances * targets.Count)));
        }

        private List<Vector3> GetWorldPositions(List<ISpecialEffectTarget> targets)
        {
            List<Vector3> worldPositions = new List<Vector3>();
            foreach(var target in targets)
            {
                // A zero WorldPosition counts as unset and falls back to the feet node, even for a
                // target that really stands at the world origin.
                if(target.WorldPosition != Vector3.zero)
                {
                    worldPositions.Add(target.WorldPosition);
                }
                else{
                    worldPositions.Add(target.CharacterNodes.FeetNode.position);
                }
            }
            
            return worldPositions;
        }

        private void AddAdditionalInstances(List<Vector3> worldPositions)
        {
            for (int i = 0; i < worldPositions.Count; i++)
            {
                // The first position moves the whole effect instead of spawning a copy, so N
                // positions give N − 1 copies.
                if (i == 0)
                {
                    transform.position = worldPositions[i];
                    continue;
                }
                
                // Each copy is placed at a world position and parented to this object.
                var feedback = Instantiate(_scalableFeedbacks, worldPositions[i], Quaternion.identity, transform);
                _scalableInstances.Add(feedback);
            }
        }
        
        private IEnumerator OnDamageRoutine(List<ISpecialEffectTarget> targets)
        {
            // Target k (counting from 0) is hit at _damageTriggerDelay + k·_delayBetweenInstances,
            // in list order.
            yield return new WaitForSeconds(_damageTriggerDelay);
            
            foreach (var target in targets)
            {
                OnDamage?.SafeInvoke(target);
                yield return new WaitForSeconds(_delayBetweenInstances);
            }
        }

        private IEnumerator PlayFeedbackRoutine()
        {
            // Timeline: main at 0 s, original scalable at _delayBeforeScalableFeedbacks, and copy
            // i (from 0) at that plus (i + 1)·_delayBetweenInstances. With the defaults and 3
            // targets, that is 0, 0.8, 1.1 and 1.4 s.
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
