/*
 * Plays a spell effect that covers the whole battlefield. One main feedback is placed at the
 * centre of the default battle map, and one scalable feedback is played per target, one after
 * another. Show centres the main feedbacks and collects a world position for each target. It
 * reuses the serialized scalable feedbacks for the first target and clones it for every later one.
 * It then starts coroutines for playback, the staggered damage callbacks, completion and
 * destruction. The completion and destroy delays grow by _delayBetweenInstances for each target so
 * they cover the stagger.
 */
using System.Collections;
using System.Collections.Generic;
using Fennelia.Cartography;
using MoreMountains.Feedbacks;
using SongsOfConquest.Common.Constants;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

#nullable enable
namespace SongsOfConquest.Client.View.Effects
{
    public class BattleWideSpellBehaviour : AbstractSpecialEffectBehaviour
    {
       
        [SerializeField]
        private float _delayBetweenInstances = .3f;
        [SerializeField]
        private float _delayBeforeScalableFeedbacks = .8f;
        /// <summary>
        /// Holds the clones made for the second and later targets, since the first target reuses
        /// _scalableFeedbacks itself. With N targets this list gains N - 1 entries.
        /// </summary>
        private List<MMFeedbacks> _scalableInstances = new();

        [SerializeField]
        private MMFeedbacks _mainFeedbacks = default!;
        [SerializeField]
        private MMFeedbacks _scalableFeedbacks = default!;
        [SerializeField, Tooltip("The character nodes to position the scalable effects at")]
        private CharacterEffectNode _scalableEffectNode;
        [Inject] 
        private ICartographyConverter _cartographyConverter = default!;
        
        public override void Show(List<ISpecialEffectTarget> targets, bool isFlipped)
        {
            {
                // move the mmfeedbacks to the center
                var cartographyConverter = _cartographyConverter;
                // The centre grid point comes from integer division, so odd sizes round down: a 11
                // x 8 map gives point (5, 4), which is then converted to world space.
                float3 mapWorld = cartographyConverter.PointToWorld(new int2(SongsOfConquest.Common.Constants.Battle.DEFAULT_MAP_SIZE.x / 2, SongsOfConquest.Common.Constants.Battle.DEFAULT_MAP_SIZE.y / 2));
                _mainFeedbacks.transform.position = mapWorld;
            }
            
            List<Vector3> worldPositions = GetWorldPositions(targets);
            AddAdditionalInstances(worldPositions);

            AbstractSpecialEffectFlipper[] flippables = GetComponentsInChildren<AbstractSpecialEffectFlipper>();
            Flip(isFlipped, flippables);
            StartCoroutine(PlayFeedbackRoutine());

            if (_useDamageTrigger)
            {
                StartCoroutine(OnDamageRoutine(targets));
            }
            // For example, _duration 2, _delayBetweenInstances 0.3 and 4 targets give completion
            // after 2 + 0.3 * 4 = 3.2 seconds.
            StartCoroutine(OnCompleteRoutine(_duration + _delayBetweenInstances * targets.Count));
            StartCoroutine(DestroyRoutine(_destroyDelay + _delayBetweenInstances * targets.Count));
        }

        private List<Vector3> GetWorldPositions(List<ISpecialEffectTarget> targets)
        {
            var worldPositions = new List<Vector3>();
            foreach (var target in targets)
            {
                // A zero WorldPosition counts as no position. The code then falls back to the
                // target's node chosen by _scalableEffectNode.
                if (target.WorldPosition != Vector3.zero)
                {
                    worldPositions.Add(target.WorldPosition);
                }
                else
                {
                    worldPositions.Add(GetNodeTransform(target, _scalableEffectNode).position);
                }
            }

            return worldPositions;
        }

        private void AddAdditionalInstances(List<Vector3> worldPositions)
        {
            for (var i = 0; i < worldPositions.Count; i++)
            {
                // The first position moves the existing serialized feedbacks instead of cloning
                // them, so one target creates no clones. An empty list leaves everything where it
                // was.
                if (i == 0)
                {
                    _scalableFeedbacks.transform.position = worldPositions[i];
                    continue;
                }

                // Clones are parented under this object, so they follow its transform and go away
                // with its GameObject.
                MMFeedbacks instance = Instantiate(_scalableFeedbacks, worldPositions[i], Quaternion.identity, transform);
                _scalableInstances.Add(instance);
            }
        }

        /// <summary>
        /// Waits _damageTriggerDelay, then raises OnDamage once per target in list order, spaced
        /// _delayBetweenInstances apart, the same spacing used between the visual instances.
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
        /// Plays the main feedbacks, then after _delayBeforeScalableFeedbacks the first target's
        /// feedbacks, then each clone _delayBetweenInstances after the previous one. With 3
        /// targets, 0.8 and 0.3 the scalable effects start at 0.8, 1.1 and 1.4 seconds.
        /// </summary>
        private IEnumerator PlayFeedbackRoutine()
        {
            _mainFeedbacks.PlayFeedbacks();
            yield return new WaitForSeconds(_delayBeforeScalableFeedbacks);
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
