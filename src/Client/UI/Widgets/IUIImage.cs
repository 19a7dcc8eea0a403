/*
 * An interface element whose sprite and aspect preservation can be set.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public interface IUIImage : IUITransform
    {
        Sprite Sprite { get; set; }

        bool PreserveAspect { get; set; }
    }
}
