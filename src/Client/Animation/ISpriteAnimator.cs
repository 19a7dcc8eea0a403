/*
 * Extends IAnimator with visibility, sorting order, flip, color and alpha for a sprite target.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Animation
{
    public interface ISpriteAnimator : IAnimator
    {
        public bool Visible { get; set; }
        public int SortingOrder { get; set; }
        public bool Flip { get; set; }
        public Color Color { get; set; }
        public float Alpha { get; set; }
    }
}
