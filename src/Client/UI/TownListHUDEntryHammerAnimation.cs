/*
 * Swings a town-list hammer icon in an endless loop while the object is enabled, and snaps it
 * upright when the object is disabled.
 */
using DG.Tweening;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public class TownListHUDEntryHammerAnimation : MonoBehaviour
    {
        [SerializeField] 
        private float _duration = 0.3f;

        [SerializeField] 
        private float _angle = 45f;

        [SerializeField]
        private float returnDuration = 0.5f;
        
        [SerializeField] 
        private float _delay = .3f;

        [SerializeField]
        private Ease _ease;

        [SerializeField]
        private Ease _returnEase;

        private Sequence sequence;
        
        /// <summary>
        /// Each loop waits _delay, rotates to +_angle over _duration, then swings to -0.2 of the
        /// angle over returnDuration. The defaults give 0.3 + 0.3 + 0.5 = 1.1 seconds per loop,
        /// swinging to 45 degrees and then to -9 degrees.
        /// </summary>
        private void OnEnable()
        {
            sequence = DOTween.Sequence();
            sequence.Append(transform.DOLocalRotate(new Vector3(0f, 0f, _angle), _duration).SetEase(_ease));
            sequence.Append(transform.DOLocalRotate(new Vector3(0f, 0f, -_angle * .2f), returnDuration).SetEase(_returnEase));
            sequence.PrependInterval(_delay);
            sequence.SetLoops(-1);
            sequence.Play();
        }

        private void OnDisable()
        {
            transform.localRotation = Quaternion.identity;
            sequence.Kill();
        }
    }
}
