using System;
using SongsOfConquest.Client.View.Animation;
using UnityEngine;

namespace SongsOfConquest.Tools.Effects
{
    /// <summary>
    /// One troop of the effect playground: plays its clips by name and reports when a clip that
    /// does not loop has played to its end.
    /// </summary>
    public class TroopEffectPlaygroundMenu : MonoBehaviour
    {
        private AbstractFrameSpriteAnimator _animator;

        public event Action OnAnimationComplete;

        /// <summary>
        /// False when the troop has no animator or no clip of that name.
        /// </summary>
        public bool PlayAnimation(string clipName)
        {
            AbstractFrameSpriteAnimator animator = FindAnimator();
            return animator != null && animator.Play(clipName);
        }

        /// <summary>
        /// Stops the clip that is playing, looping or not, on its current frame.
        /// </summary>
        public void StopLoop()
        {
            FindAnimator()?.Pause();
        }

        private AbstractFrameSpriteAnimator FindAnimator()
        {
            AbstractFrameSpriteAnimator animator = GetComponentInChildren<AbstractFrameSpriteAnimator>();
            if (animator != _animator)
            {
                if (_animator != null)
                {
                    _animator.OnClipComplete -= HandleClipComplete;
                }
                _animator = animator;
                if (_animator != null)
                {
                    _animator.OnClipComplete += HandleClipComplete;
                }
            }
            return _animator;
        }

        private void HandleClipComplete()
        {
            OnAnimationComplete?.Invoke();
        }
    }
}
