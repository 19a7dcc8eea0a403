/*
 * Drives the hover and selection look of a lobby map-type button, so that mouse hover from the
 * UIButton and keyboard or controller selection share the same two handlers. Begin-hover turns on
 * the bottom particles, clears the disabled material, grows the floating background to 1.1 and
 * fades the selection group in. End-hover reverses these, resets the root scale to one and turns
 * off image panning. Awake and OnEnable both force the idle look, and each handler kills running
 * tweens on a target before starting a new one.
 */
using DG.Tweening;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu
{
    public class LobbyMapTypeButton : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        #region Fields

        [SerializeField]
        private ImagePanner _imagePanner;
        [SerializeField]
        private ParticleSystem _bottomParticleSystem;
        [SerializeField]
        private Image _floatingBackground;
        [SerializeField]
        private Material _disabledMaterial;
        [SerializeField]
        private GameObject _floaterOverlay;
        [SerializeField]
        private Image _colorOverlayImage;
        [SerializeField]
        private UIButton _button;
        [SerializeField]
        private CanvasGroup _selectionCanvasGroup;
        #endregion Fields

        #region MonoBehaviour

        private void Awake()
        {
            // Put the button in its idle look before any hover event can arrive.
            HandleEndHover();

            _button.OnHoverEnter += HandleBeginHover;
            _button.OnHoverExit += HandleEndHover;
        }

        private void OnEnable()
        {
            // Resets to idle each time the object becomes active, so a hovered look left when it
            // was disabled does not carry over.
            HandleEndHover();
        }

        private void OnDestroy()
        {
            _button.OnHoverEnter -= HandleBeginHover;
            _button.OnHoverExit -= HandleEndHover;
        }

        #endregion MonoBehaviour

        #region ISelectHandler, IDeselectHandler

        public void OnSelect(BaseEventData eventData)
        {
            HandleBeginHover();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            HandleEndHover();
        }

        #endregion ISelectHandler, IDeselectHandler

        #region UIButton Callbacks

        /// <summary>
        /// The parameter is optional so the method can serve as a UIButton event handler and also
        /// be called directly; its value is ignored.
        /// </summary>
        private void HandleEndHover(IUIButton obj = null)
        {
            transform.DOKill();

            _bottomParticleSystem.gameObject.SetActive(false);

            _imagePanner.PanningEnabled = false;

            // Stops a running grow tween from begin-hover so it cannot fight this shrink back to
            // 1.0.
            _floatingBackground.transform.DOKill();

            _floatingBackground.transform.DOScale(1.0f, 0.15f);

            _floatingBackground.material = _disabledMaterial;

            _floaterOverlay.SetActive(true);

            transform.DOScale(Vector3.one, 0.1f);

            _colorOverlayImage.gameObject.SetActive(true);

            _selectionCanvasGroup.DOKill();

            _selectionCanvasGroup.DOFade(0.0f, 0.1f);
        }

        private void HandleBeginHover(IUIButton obj = null)
        {
            _bottomParticleSystem.gameObject.SetActive(true);

            // Only stops a running shrink of the root; begin-hover starts no root scale tween of
            // its own.
            transform.DOKill();

            // With no material set, the image falls back to the default UI material, which removes
            // the disabled look.
            _floatingBackground.material = null;

            _floatingBackground.transform.DOKill();

            _floatingBackground.transform.DOScale(1.1f, 0.3f);

            _floaterOverlay.SetActive(false);

            _colorOverlayImage.gameObject.SetActive(false);

            _selectionCanvasGroup.DOKill();

            _selectionCanvasGroup.DOFade(1.0f, 0.2f);
        }

        #endregion UIButton Callbacks
    }
}
