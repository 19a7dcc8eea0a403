/*
 * Shows a skill's icon and fades it with DOTween through the CanvasGroup's alpha. Setup stores the
 * sprite even when no Image is set. FadeIn activates the object before it tweens. FadeOut and Hide
 * only change alpha and leave the object active.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure
{
    // The icon slot of a skill offered at level up; it fades in and out with the offer.
    public class SkillComponentSkillSlot : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private CanvasGroup _canvasGroup;

        public Sprite Icon { get; private set; }

        public void Setup(Sprite icon)
        {
            Icon = icon;
            if (_icon != null)
            {
                _icon.sprite = icon;
            }
        }

        public Tween FadeIn(float duration)
        {
            gameObject.SetActive(true);
            return DOFade(1f, duration);
        }

        public Tween FadeOut(float duration)
        {
            return DOFade(0f, duration);
        }

        public void Hide()
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 0f;
            }
        }

        /// <summary>
        /// Returns null when no CanvasGroup is set, so a caller that joins these tweens into a
        /// sequence can get null back.
        /// </summary>
        public Tween DOFade(float alpha, float duration)
        {
            return _canvasGroup != null ? _canvasGroup.DOFade(alpha, duration) : null;
        }
    }
}
