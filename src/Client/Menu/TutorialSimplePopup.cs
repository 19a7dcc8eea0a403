/*
 * A one-page tutorial popup with a title, body text, an OK button and a tutorials toggle. Show
 * stores the tutorial manager, syncs the toggle to it, slides and fades the panel in, and returns
 * an Async. Hide, which the OK button also triggers, completes that Async. Toggle changes are
 * written to the manager's TutorialsEnabled setting.
 */
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class TutorialSimplePopup : MonoBehaviour
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UITextMesh _text;
        [SerializeField] private UITextMesh _titleText;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private UIButton _okButton;
        [SerializeField] private UIToggle _uiToggle;

        [Inject] private ISoundManager _soundManager;

        /// <summary>
        /// Stays null until the first Show, so toggle changes before then are not written anywhere.
        /// </summary>
        private ITutorialManager _tutorialManager;
        private Async _async;
        private const float FADE_IN_DURATION = 0.15f;

        public UIButton OkButton => _okButton;
        public UIToggle Toggle => _uiToggle;

        void Awake()
        {
            // The toggle is reset before the handler is subscribed, so this reset never reaches
            // HandleToggle.
            _uiToggle.ToggleValue = false;
            gameObject.SetActive(false);
            _uiToggle.OnToggleValueChanged += HandleToggle;
            _okButton.OnClicked += Hide;
        }

        private void HandleToggle()
        {
            if (_tutorialManager != null)
            {
                _tutorialManager.TutorialsEnabled = _uiToggle.ToggleValue;
            }
        }

        private void OnDestroy()
        {
            _uiToggle.OnToggleValueChanged -= HandleToggle;
            _okButton.OnClicked -= Hide;
        }

        public Async Show(string localizedHeader, string localizedBody, ITutorialManager tutorialManager)
        {
            _tutorialManager = tutorialManager;
            _uiToggle.ToggleValue = _tutorialManager.TutorialsEnabled;

            _soundManager?.PostEvent("Common_SimpleTutorialOpen");
            
            //Reset position
            _canvasGroup.transform.localPosition = new Vector3(-250.0f, 0.0f, 0.0f);
            // The panel starts 250 units to the left and slides to x 0 while fading in, both over
            // 0.15 s.
            _canvasGroup.transform.DOLocalMoveX(0f, FADE_IN_DURATION);
            _canvasGroup.alpha = 0.0f;
            _canvasGroup.DOFade(1f, FADE_IN_DURATION);

            gameObject.SetActive(true);

            _async = new Async();

            _titleText.Text = localizedHeader.ToUpper();
            _text.Text = localizedBody;
            // The layout is rebuilt after the new text is set so the container sizes to the new
            // text.
            _container.RebuildLayout();

            return _async;
        }

        public void Hide()
        {
            // The Async completes and the close sound plays only while one is pending; the object
            // is hidden in every case.
            if (_async != null)
            {
                var async = _async;
                _async = null;
                async.Complete();
                _soundManager?.PostEvent("Common_DefaultPopupClose");
            }
            
            gameObject.SetActive(false);
        }
    }
}
