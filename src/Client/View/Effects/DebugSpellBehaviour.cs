/*
 * Plays one feedback per target, staggered in time, with no central effect. Show gathers a world
 * position per target and moves this object itself to the first position. It clones
 * _scalableFeedbacks at every later position under this object, then starts coroutines for
 * staggered playback, staggered damage callbacks, completion and destruction. The completion and
 * destroy delays grow by _delayBetweenInstances per target to cover the stagger.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

#nullable enable
namespace SongsOfConquest.Client.View.Effects
{
    public class DebugSpellBehaviour : AbstractSpecialEffectBehaviour
    {
        [SerializeField]
        private float _delayBetweenInstances = .3f;
        
        /// <summary>
        /// Clones for the second and later targets; with N targets, N - 1 are added.
        /// </summary>
        private List<MMFeedbacks> _scalableInstances = new();
        [SerializeField]
        private MMFeedbacks _scalableFeedbacks = default!;

        public override void Show(List<ISpecialEffectTarget> targets, bool isFlipped)
        {
            List<Vector3> worldPositions = GetWorldPositions(targets);
            AddAdditionalInstances(worldPositions);

            AbstractSpecialEffectFlipper[] flippables = GetComponentsInChildren<AbstractSpecialEffectFlipper>();
            Flip(isFlipped, flippables);
            StartCoroutine(PlayFeedbackRoutine());

            if (_useDamageTrigger)
            {
                StartCoroutine(OnDamageRoutine(targets));
            }
            // For example, _duration 1, delay 0.3 and 5 targets give completion after 1 + 0.3 * 5
            // = 2.5 seconds.
            StartCoroutine(OnCompleteRoutine(_duration + _delayBetweenInstances * targets.Count));
            StartCoroutine(DestroyRoutine(_destroyDelay + _delayBetweenInstances * targets.Count));
        }

        private List<Vector3> GetWorldPositions(List<ISpecialEffectTarget> targets)
        {
            var worldPositions = new List<Vector3>();
            foreach (var target in targets)
            {
                // A zero WorldPosition counts as missing and falls back to the target's feet node.
                if (target.WorldPosition != Vector3.zero)
                {
                    worldPositions.Add(target.WorldPosition);
                }
                else
                {
                    worldPositions.Add(target.CharacterNodes.FeetNode.position);
                }
            }

            return worldPositions;
        }

        private void AddAdditionalInstances(List<Vector3> worldPositions)
        {
            for (var i = 0; i < worldPositions.Count; i++)
            {
                // The first position moves this object rather than _scalableFeedbacks, and no
                // clone is made for it.
                if (i == 0)
                {
                    transform.position = worldPositions[i];
                    continue;
                }

                MMFeedbacks instance = Instantiate(_scalableFeedbacks, worldPositions[i], Quaternion.identity, transform);
                _scalableInstances.Add(instance);
            }
        }

        /// <summary>
        /// Waits _damageTriggerDelay, then raises OnDamage per target in list order,
        /// _delayBetweenInstances apart.
        /// </summary>
        private IEnumerator OnDamageRoutine(List<ISpecialEffectTarget> targets)
        {
            yield return new WaitForSeconds(_damageTriggerDelay);
            foreach (var target in targets)
            {
                OnDamage.SafeInvoke(target);
                yield return new WaitForSeconds(_delayBetweenInstances);
            }
        }

        /// <summary>
        /// _scalableFeedbacks plays at once, and each clone plays _delayBetweenInstances after the
        /// previous one, e.g. at 0.3, 0.6 and 0.9 seconds for three clones.
        /// </summary>
        private IEnumerator PlayFeedbackRoutine()
        {
            _scalableFeedbacks.PlayFeedbacks();
            for (var i = 0; i < _scalableInstances.Count; i++)
            {
                MMFeedbacks instance = _scalableInstances[i];
                yield return new WaitForSeconds(_delayBetweenInstances);
                instance.PlayFeedbacks();
            }
        }
    }
}
