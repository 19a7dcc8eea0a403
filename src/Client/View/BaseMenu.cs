/*
 * Shows and hides a menu panel, handing the slide to an injected animator when one is bound and
 * the object is a RectTransform. The anchored position recorded in Awake is the rest position
 * given to MoveIn and MoveOut. IsVisible tracks the last request, so a late MoveOut completion can
 * tell whether the menu was shown again meanwhile.
 */
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View
{
    /// <summary>
    /// A panel that slides in from and out to one side of the screen. Without a menu animator it
    /// snaps; a hidden menu's object is inactive.
    /// </summary>
    public class BaseMenu : MonoBehaviour
    {
        [SerializeField] private bool _showOnEnable = true;
        [SerializeField] private MenuAnimationDirection _direction = MenuAnimationDirection.Left;
        [SerializeField] private MenuAnimationEase _ease = MenuAnimationEase.OutCubic;
        [SerializeField] private float _duration = 0.3f;

        [InjectOptional] private IMenuAnimator _animator;

        private RectTransform _rectTransform;
        private Vector2 _originalAnchoredPosition;

        public bool ShowOnEnable => _showOnEnable;
        public bool IsVisible { get; private set; }

        private void Awake()
        {
            _rectTransform = transform as RectTransform;
            if (_rectTransform != null)
            {
                _originalAnchoredPosition = _rectTransform.anchoredPosition;
            }
        }

        public Async Show(bool snap = false)
        {
            IsVisible = true;
            // The object is activated before the move starts so the animator works on a visible
            // panel.
            gameObject.SetActive(true);
            if (_animator == null || _rectTransform == null)
            {
                return Async.MakePrecompleted();
            }
            return _animator.MoveIn(_rectTransform, _originalAnchoredPosition, _ease, _direction, _duration, snap);
        }

        public Async Hide(bool snap = false)
        {
            IsVisible = false;
            if (_animator == null || _rectTransform == null)
            {
                gameObject.SetActive(false);
                return Async.MakePrecompleted();
            }
            return _animator.MoveOut(_rectTransform, _originalAnchoredPosition, _ease, _direction, _duration, snap)
                .Then(() =>
                {
                    // Skips deactivation when Show ran before the slide-out finished. It also
                    // skips it when the object has been destroyed, which Unity's overloaded null
                    // check reports as this == null.
                    if (!IsVisible && this != null)
                    {
                        gameObject.SetActive(false);
                    }
                });
        }
    }
}
