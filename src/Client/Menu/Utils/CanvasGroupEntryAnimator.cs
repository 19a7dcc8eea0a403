/*
 * Plays a fade, scale and slide-in animation with DOTween each time the UI element is enabled.
 * Awake caches the CanvasGroup, the RectTransform and the anchored position to return to. OnEnable
 * stops running tweens, hides the group and starts a coroutine that waits at least one frame end.
 * The coroutine then offsets the element and tweens alpha, scale and position back, delayed by
 * sibling index so that siblings enter one after another.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Utils
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupEntryAnimator : MonoBehaviour
    {
        [Tooltip("If this is a heavy scene to load add some additional frames before entry animation begin")] [SerializeField]
        private int _framesToDelay;
        [SerializeField] private Vector3 _distance = new Vector3(1, 0, 0);
        [SerializeField] private bool _useSiblingDelay = true;
        [SerializeField] private float _delayPerSiblingIndex = .015f;
        [SerializeField] private float _entryDuration = .2f;
        [SerializeField] private Ease _entryEase = Ease.OutCubic;
        [SerializeField] private Vector3 _preEntryScale = Vector3.one;
        
        private CanvasGroup _canvasGroup;
        private RectTransform _rectTransform;
        /// <summary>
        /// Read only in Awake, so every later entry returns to this same position.
        /// </summary>
        private Vector2 _startPos;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _rectTransform = GetComponent<RectTransform>();
            _startPos = _rectTransform.anchoredPosition;
        }

        private void OnEnable()
        {
            // Stops an unfinished entry from an earlier enable from tweening against the new one.
            _canvasGroup.DOKill();
            _rectTransform.DOKill();

            _canvasGroup.alpha = 0;
            
            StartCoroutine(DelayEntry());
        }

        private IEnumerator DelayEntry()
        {
            yield return new WaitForEndOfFrame();

            for (var i = 0; i < _framesToDelay; ++i)
            {
                yield return new WaitForEndOfFrame();
            }
            
            // Example: sibling index 4 at 0.015 per index gives a 0.06 second delay; the first
            // child starts at once.
            var delayAmount = _useSiblingDelay ? _delayPerSiblingIndex * transform.GetSiblingIndex() : 0;
            
            _rectTransform.localScale = _preEntryScale;
            // The offset is applied to localPosition, while the tween below brings
            // anchoredPosition back to the cached start.
            _rectTransform.localPosition = _rectTransform.localPosition + _distance;
            _canvasGroup.DOFade(1, _entryDuration).SetDelay(delayAmount);
            _rectTransform.DOScale(Vector3.one, _entryDuration).SetEase(_entryEase).SetDelay(delayAmount);
            _rectTransform.DOAnchorPos(_startPos, _entryDuration).SetEase(_entryEase).SetDelay(delayAmount);
        }
    }
}
