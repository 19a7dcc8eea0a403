/*
 * Animates a RectTransform in or out relative to its original anchored position, using a chosen
 * ease, direction and duration. Both methods return an Async and have an optional snap flag that
 * defaults to false.
 */
namespace SongsOfConquest.Client.View
{
    using Fennelia.Utilities;
    using UnityEngine;

    public interface IMenuAnimator
    {
        Async MoveIn(RectTransform transform, Vector2 originalAnchoredPosition,
            MenuAnimationEase easeType, MenuAnimationDirection direction, float animationDuration, bool snap = false);

        Async MoveOut(RectTransform transform, Vector2 originalAnchoredPosition,
            MenuAnimationEase easeType, MenuAnimationDirection direction, float animationDuration, bool snap = false);
    }
}
