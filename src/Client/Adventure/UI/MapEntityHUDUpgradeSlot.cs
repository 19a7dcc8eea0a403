/*
 * Shows one upgrade slot as filled or empty, and can pop the filled image in from three times its
 * scale.
 */
using DG.Tweening;
using SongsOfConquest.Client.UI;
using UnityEngine;


namespace SongsOfConquest.Client.Adventure.UI
{
    public class MapEntityHUDUpgradeSlot : MonoBehaviour
    {
        [SerializeField] UIImage _filledSlot;

        private float _scaleDuration = 0.2f;
        private float _delay = 0f;

        public void SetFilled(bool isFilled)
        {
            _filledSlot.Active = isFilled;
        }

        public void FilledSlotAnimation()
        {
            var originalScale = _filledSlot.transform.localScale;

            // Starts at triple the current scale, then tweens back to it over 0.2 seconds with an
            // ease-in.
            _filledSlot.transform.localScale = new Vector3(originalScale.x * 3, originalScale.y * 3, originalScale.z * 3);

            _filledSlot.transform
                .DOScale(originalScale, _scaleDuration)
                .SetEase(Ease.InCubic)
                .SetDelay(_delay);
        }
    }
}
