/*
 * Fills the header and body, moves the container under the right or the left anchor, opens it with
 * a sound and returns a new Async. Hide reverses this and completes that Async, and does nothing
 * when no popup is showing. Awake must run before Show so the container starts hidden and the
 * close button is connected.
 */
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Hint popup on the map: a header, a body and a close button, shown on the right or the left
    /// side. The returned Async completes when the popup is hidden.
    /// </summary>
    public class MapMessagePopup : MonoBehaviour, IMapMessagePopup
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UITransform _rightAnchor;
        [SerializeField] private UITransform _leftAnchor;
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _bodyText;
        [SerializeField] private UIButton _closeButton;

        [Inject] private ISoundManager _soundManager;

        private Async _async;

        private void Awake()
        {
            _container.gameObject.SetActive(false);
            // The close button always hides with the close sound.
            _closeButton.OnClicked += () => Hide(true);
        }

        public Async Show(string localizedHeader, string localizedBody, bool showToTheRight)
        {
            _headerText.Text = localizedHeader;
            _bodyText.Text = localizedBody;
            // With worldPositionStays false the container keeps its local layout, so it sits at
            // the chosen anchor.
            _container.transform.SetParent((showToTheRight ? _rightAnchor : _leftAnchor).transform, false);
            _container.gameObject.SetActive(true);
            _soundManager.PostEvent("Adventure_HintPopupOpen");
            // Calling Show while the popup is open replaces the Async, so only the latest one is
            // completed.
            _async = new Async();
            return _async;
        }

        public void Hide(bool playSound)
        {
            // A second Hide does nothing and plays no sound.
            if (_async == null)
            {
                return;
            }

            if (playSound)
            {
                _soundManager.PostEvent("Adventure_HintPopupClose");
            }

            _container.gameObject.SetActive(false);
            // The field is cleared before Complete, so a continuation can call Show again without
            // its new Async being wiped.
            Async async = _async;
            _async = null;
            async.Complete();
        }
    }
}
