/*
 * Sets the frame rate multiplier of every sprite animator under this object from a per-level
 * table.
 */
using SongsOfConquest.Client.View.Animation;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
    public class LevelNodeAnimationSpeed : MonoBehaviour, ILevelNode
    {
        [SerializeField] private float[] _modifierAtLevels;

        public void SetLevel(int oldLevel, int newLevel)
        {
            // Levels count from 1 and are clamped to the table, so level 0 uses entry 0 and levels
            // past the end use the last entry.
            var index = Mathf.Max(0, newLevel - 1);
            var modifier = _modifierAtLevels[Mathf.Min(index, _modifierAtLevels.Length - 1)];

            foreach (var animator in GetComponentsInChildren<ISpriteAnimator>())
            {
                animator.FrameRateMultiplier = modifier;
            }
        }
    }
}
