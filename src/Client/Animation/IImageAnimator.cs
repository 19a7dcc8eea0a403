/*
 * Extends IAnimator with visibility, color and alpha for an image target.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Animation
{
    public interface IImageAnimator : IAnimator
    {
        public bool Visible { get; set; }
        public Color Color { get; set; }
        public float Alpha { get; set; }
    }
}
