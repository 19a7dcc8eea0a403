/*
 * Uses DOTween to move a RectTransform out by an offset and back to its resting position, with
 * each leg taking half the duration.
 */
using DG.Tweening;
using UnityEngine;

namespace SongsOfConquest.Client.Input
{
    // Nudges a RectTransform by an offset and back to where it rested, e.g. to draw the eye to a
    // highlighted item.
    public class RectTransformMover : MonoBehaviour
    {
        [SerializeField] private RectTransform _target;
        [SerializeField] private Vector2 _offset = new Vector2(0f, 10f);
        [SerializeField, Min(.01f)] private float _duration = .3f;

        private Vector2 _restPosition;
        private bool _hasRestPosition;

        public void Move()
        {
            // Falls back to this object's own RectTransform; if there is none, nothing happens.
            RectTransform target = _target != null ? _target : transform as RectTransform;
            if (target == null)
            {
                return;
            }

            // The rest position is captured only on the first Move, so repeated calls always
            // return to it and never drift.
            if (!_hasRestPosition)
            {
                _restPosition = target.anchoredPosition;
                _hasRestPosition = true;
            }

            // Running tweens are killed and the target is snapped back before a new sequence
            // starts, so rapid calls don't stack.
            target.DOKill();
            target.anchoredPosition = _restPosition;
            // Example: with the default 0.3 seconds, the move out and the move back take 0.15
            // seconds each.
            DOTween.Sequence()
                .Append(target.DOAnchorPos(_restPosition + _offset, _duration * .5f))
                .Append(target.DOAnchorPos(_restPosition, _duration * .5f));
        }
    }
}
