/*
 * Shows one effect at the average world position of all its targets, flips it, and schedules
 * per-target damage callbacks, completion and destruction.
 */
using System.Collections.Generic;
using UnityEngine;

#nullable enable
namespace SongsOfConquest.Client.View.Effects
{
    public class CenteredSingleSpellBehaviour : AbstractSpecialEffectBehaviour
    {
        public override void Show(List<ISpecialEffectTarget> targets, bool isFlipped)
        {
            var position = GetCenter(targets);
            transform.position = position;

            AbstractSpecialEffectFlipper[] flippables = GetComponentsInChildren<AbstractSpecialEffectFlipper>();
            Flip(isFlipped, flippables);

            if (_useDamageTrigger)
            {
                foreach (ISpecialEffectTarget target in targets)
                {
                    // Each target gets its own coroutine with the same delay, so all hits fire at
                    // once rather than staggered.
                    StartCoroutine(DelayOnHitRoutine(_damageTriggerDelay, target));
                }
            }
            StartCoroutine(OnCompleteRoutine(_duration));
            StartCoroutine(DestroyRoutine(_destroyDelay));
        }
        
        /// <summary>
        /// Returns the arithmetic mean of the vectors, or Vector3.zero for null or empty input. For
        /// example, (0,0,0) and (2,4,0) give (1,2,0).
        /// </summary>
        public static Vector3 CenterOfVectors(List<Vector3> vectors) {
            Vector3 sum = Vector3.zero;
            if (vectors == null || vectors.Count == 0) {
                return sum;
            }
 
            foreach (Vector3 vec in vectors) {
                sum += vec;
            }
            return sum / vectors.Count;
        }
        
        private Vector3 GetCenter(List<ISpecialEffectTarget> targets)
        {
            var worldPositions = new List<Vector3>();
            foreach (var target in targets)
            {
                // A zero WorldPosition falls back to the target's feet node before averaging.
                if(target.WorldPosition != Vector3.zero)
                {
                    worldPositions.Add(target.WorldPosition);
                }
                else
                {
                    worldPositions.Add(target.CharacterNodes.FeetNode.position);
                }
            }

            return CenterOfVectors(worldPositions);
        }
    }
}
