/*
 * Animates a UI element when it is hovered by the pointer or selected by keyboard or controller.
 * Both kinds of event lead to the same Enter and Exit tweens. Enter gives a short punch, scales
 * the element to the configured size and slides it by a configured offset. Exit scales it back to
 * 1 and slides it back to the position it had in Awake.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class HoverAnimationBehaviour : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Scaling")]
        [SerializeField]
        private float _scaleSize = 1.0f;

        [SerializeField]
        private Ease _scaleEase = Ease.OutBack;

        [Header("Movement")]
        [SerializeField]
        private Ease _moveEase = Ease.OutCirc;

        [SerializeField]
        private Vector2 _moveDistance = Vector2.zero;

        [Header("Punch")]
        [SerializeField]
        private Vector2 _punchScale = Vector2.one;

        [SerializeField]
        private int _punchVibrato = 10;

        [SerializeField]
        private float _punchElasticity = 1f;

        private RectTransform _rectTransform = null;
        Vector2 _startPos;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // The resting position is captured once, so Exit always returns the element here, even
            // if its layout position changes later.
            _startPos = _rectTransform.anchoredPosition;
        }

        public void OnSelect(BaseEventData eventData)
        {
            Enter();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            Exit();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Enter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Exit();
        }

        private void Enter()
        {
            // Stops any running tweens on the element first, so an Exit still in progress does not
            // fight the new enter tweens.
            _rectTransform.DOKill();
            _rectTransform.DOPunchScale(_punchScale, 0.15f, _punchVibrato, _punchElasticity);
            // Default values give a scale of 1 and a zero offset, so only the punch is visible
            // unless the inspector values are changed.
            _rectTransform.DOScale(Vector3.one * _scaleSize, 0.15f).SetEase(_scaleEase);
            _rectTransform.DOAnchorPos(_startPos + _moveDistance, 0.15f).SetEase(_moveEase);
        }

        private void Exit()
        {
            // Kills the enter tweens, including an unfinished punch, before returning to rest over
            // 0.1 seconds.
            _rectTransform.DOKill();
            _rectTransform.DOScale(1.0f, 0.1f);
            _rectTransform.DOAnchorPos(_startPos, 0.1f).SetEase(Ease.OutCubic);
        }
    }
}
