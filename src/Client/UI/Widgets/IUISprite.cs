/*
 * Anything whose sprite tint colour can be read and set.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public interface IUISprite
    {
        Color SpriteColor { get; set; }
    }
}
