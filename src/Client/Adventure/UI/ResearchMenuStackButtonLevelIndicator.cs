/*
 * One level slot of a research stack button: SetFilled fades the filled slot in or hides it at
 * once, and SetAsActive tints the slot white or with the overlay color. The glow pulse and
 * particle effect play only when a slot turns filled with playAnim set, tracked through wasFilled
 * between calls.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class ResearchMenuStackButtonLevelIndicator : MonoBehaviour
    {
        [SerializeField] private Image _filledSlot;
        [SerializeField] private Image _slotImage;

        [SerializeField] private Image _glowImage;
        [SerializeField] private Color _overlayColor = Color.white;
        [SerializeField] private ParticleSystem _vfx;
        /// <summary>
        /// White with zero alpha; assigning it hides the filled slot instantly instead of fading.
        /// </summary>
        private Color _noAlfa = new Color(1, 1, 1, 0);


        private bool wasFilled = false;


        public void SetFilled(bool isFilled, bool playAnim)
        {
            // Killing running tweens first keeps an older fade from overriding the new state.
            this._filledSlot.DOKill();
            this._glowImage.DOKill();
            if (isFilled)
            {
                this._filledSlot.DOFade(1, 0.4f);
                // A slot that was already filled, or a call without playAnim, just fades in with
                // no glow or particles.
                if (!wasFilled & playAnim)
                {
                    this._glowImage.DOFade(1, 0.3f).SetLoops(2, LoopType.Yoyo);
                    this._glowImage.GetComponent<RectTransform>().DOScale(1.4f, 0.3f).SetLoops(2, LoopType.Yoyo);
                    _vfx.Stop();
                    _vfx.Play();
                }
            }

            if (!isFilled)
            {
                this._filledSlot.color = this._noAlfa;
            }

            wasFilled = isFilled;
        }

        public void SetAsActive(bool isActive)
        {
            _slotImage.color = isActive ? Color.white : _overlayColor;
        }
    }
}
