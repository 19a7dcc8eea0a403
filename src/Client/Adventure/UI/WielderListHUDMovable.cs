/*
 * Plays the fly-to effect shown when a wielder is selected from the list: a movable copy of the
 * entry's portrait is created under this object at the entry's position and handed the serialized
 * curve, duration, delay and rotation to move toward the destination slot.
 */
using System.Dynamic;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.UI
{
    public partial class WielderListHUDMovable : MonoBehaviour
    {

        [Header("References")]
        [SerializeField] private WielderListHUDMovableEntry movableEntryPrefab;

        [Header("Animation Properties")]
        [SerializeField] private AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] private float animationDuration;
        [SerializeField] private float delayBeforeStarting;
        [SerializeField] private Vector2 randomDirectionModifier;
        [SerializeField] private Vector3 targetRotation;

        public void MoveWielder(Sprite wielderPortrait, Transform currentParent, RectTransform destination)
        {
            // Create a movable wielder and parent it in the canvas so it can move where it wants
            var movableWielder = Instantiate(movableEntryPrefab, transform);
            movableWielder.SetPortraitSprite(wielderPortrait);
            movableWielder.transform.position = currentParent.position;
            movableWielder.PerformDestroyableMovementToPosition(destination.transform.position, GetRandomMovementVector(), curve, animationDuration, delayBeforeStarting, targetRotation);
        }

        /// <summary>
        /// Adds a random offset from 0 up to the modifier on each axis to this object's position;
        /// the implicit conversion from Vector3 to Vector2 drops z.
        /// </summary>
        private Vector2 GetRandomMovementVector()
        {
            var randomXModifier = Random.Range(0, randomDirectionModifier.x);
            var randomYModifier = Random.Range(0, randomDirectionModifier.y);

            return transform.position + new Vector3(randomXModifier, randomYModifier);
        }
    }
}
