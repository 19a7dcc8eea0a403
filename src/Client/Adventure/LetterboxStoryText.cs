/*
 * Shows a cinematic story panel. Show takes over cutscene-level input, fills the header and body,
 * and starts TypeText. TypeText slides the letterbox bars in over two seconds, fades in the text,
 * posts the optional voice-over and reveals the body character by character. A first click or
 * confirm while typing jumps to the full text, and the next one hides the panel through ForceHide.
 * The Async returned by Show completes only when ForceHide runs or a later Show call replaces it.
 */
using System;
using System.Collections;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class LetterboxStoryText : MonoBehaviour, ILetterboxStoryText
    {
        /// <summary>
        /// Handle given to the caller of Show. ForceHide completes and clears it, and a later Show
        /// completes it before making a new one.
        /// </summary>
        private Async _loreAsync;

        [SerializeField] private UITransform _container;
        [SerializeField] private UIButton _uIBlocker;
        [SerializeField] private UITextMesh _loreText;
        [SerializeField] private UITransform _textContainer;
        [SerializeField] private UITextMesh _titleText;
        [SerializeField] private Image _continueIcon;
        [SerializeField] private Image _topLetterbox;
        [SerializeField] private Image _bottomLetterbox;
        [SerializeField] private CanvasGroup _gradients;
        [SerializeField] private GameObject _headerDivider;
        [SerializeField] private CanvasGroup _textCanvasGroup;

        [Inject] private ISoundManager _soundManager;
        [Inject] private IInputManager _inputManager;
        [Inject] private IMenuIconFactory _menuIconFactory;

        /// <summary>
        /// Non-null only while TypeText runs. AbortCurrentState checks it to choose between
        /// finishing the typing and hiding the panel.
        /// </summary>
        private Coroutine _typeRoutine;
        /// <summary>
        /// Set only when Show received a non-empty sound key. ForceHide stops and clears it.
        /// </summary>
        private IEventController _voiceOverController;

        private void Awake()
        {
            _container.gameObject.SetActive(false);
        }

        /// <summary>
        /// The null check covers destruction before injection ever filled the field.
        /// </summary>
        private void OnDestroy()
        {
            if (_inputManager is not null)
                _inputManager.OnControlsChanged -= HandleControlsChanged;
        }

        public Async Show(string localizedHeader, string localizedBody, string soundKey)
        {
            IScreenInputResponse response = _inputManager.Screen.Primary;
            // The handler is removed before it is added, so repeated Show calls do not stack a
            // second copy of AbortCurrentState on the click delegate.
            response.OnClick = (Action)Delegate.Combine(Delegate.Remove(response.OnClick, new Action(AbortCurrentState)), new Action(AbortCurrentState));
            _inputManager.Unregister(this);
            _inputManager.AddInputCallback(InputLevel.Cutscene, InputActions.UI.ExitMenu, AbortCurrentState);
            _inputManager.AddInputCallback(InputLevel.Cutscene, InputActions.UI.Confirm, AbortCurrentState);

            _inputManager.OnControlsChanged += HandleControlsChanged;
            // Called once right away, so the continue icon's sprite matches the current controls
            // before any change event fires.
            HandleControlsChanged();

            // Killing pending tweens stops a hide fade that may still be running. Its completion
            // callback would otherwise deactivate the container just after it is shown again.
            _textCanvasGroup.DOKill();
            _textCanvasGroup.alpha = 0f;

            _uIBlocker.Active = true;
            _container.gameObject.SetActive(true);

            // An empty header hides both the title and its divider.
            _headerDivider.SetActive(localizedHeader.Length > 0);
            _titleText.Text = localizedHeader.ToUpper();
            _titleText.Active = localizedHeader.Length > 0;

            // A new Async per call; a previous one not yet completed is completed first.
            if (_loreAsync is not null)
                _loreAsync.Complete();

            _loreAsync = new Async();

            _loreText.Text = localizedBody;
            // The layout is rebuilt with the full body text in place, so the container is sized
            // for all of it even though the characters appear later.
            _textContainer.RebuildLayout();

            // Stopping the old routine keeps two TypeText coroutines from writing
            // maxVisibleCharacters at the same time.
            if (_typeRoutine is not null)
                StopCoroutine(_typeRoutine);

            _typeRoutine = StartCoroutine(TypeText(localizedBody, soundKey));

            _soundManager.PostEvent("Adventure_LetterboxStorySequence_Start");

            return _loreAsync;
        }

        private IEnumerator TypeText(string text, string soundKey)
        {
            _continueIcon.DOKill();
            _continueIcon.color = _continueIcon.color.With(alpha: 0);
            _loreText.maxVisibleCharacters = 0;
            // Each bar is moved off screen by its own height, the top one up and the bottom one
            // down. Both are then tweened back to zero.
            _topLetterbox.rectTransform.anchoredPosition = new Vector2(0f, _topLetterbox.rectTransform.rect.height);
            _bottomLetterbox.rectTransform.anchoredPosition = new Vector2(0f, -_bottomLetterbox.rectTransform.rect.height);
            _gradients.alpha = 0f;

            float testDuration = 2f;
            _topLetterbox.rectTransform.DOAnchorPos(Vector2.zero, testDuration);
            _bottomLetterbox.rectTransform.DOAnchorPos(Vector2.zero, testDuration);
            _gradients.DOFade(1, testDuration);

            // The body text stays hidden until the two-second bar animation ends. If the player
            // aborts during this wait, the voice-over is never posted.
            yield return new WaitForSeconds(testDuration);

            _textCanvasGroup.DOFade(1f, 0.5f);
            _loreText.maxVisibleCharacters = 0;

            if (!string.IsNullOrEmpty(soundKey))
                _voiceOverController = _soundManager.PostEvent(soundKey);

            // The reveal rate is 43 characters per second. For example, a 215-character body takes
            // about five seconds. An empty body skips the loop and goes straight to the blink.
            float visibleLetters = 0f;

            _soundManager.PostEvent("Adventure_DialogueTypingStart");
            while (visibleLetters < text.Length)
            {
                visibleLetters += Time.deltaTime * 43;
                _loreText.maxVisibleCharacters = Mathf.FloorToInt(visibleLetters);
                yield return new WaitForFixedUpdate();
            }

            // Reached only when typing was not aborted. Clearing _typeRoutine makes the next click
            // hide the panel.
            StartContinueIconBlink();
            _soundManager.PostEvent("Adventure_DialogueTypingEnd");
            _typeRoutine = null;
        }

        /// <summary>
        /// With typing in progress, the first call lifts the character limit, forces the text alpha
        /// to 1 (it is still 0 while the bars slide in) and starts the blink. Any later call hides
        /// the panel.
        /// </summary>
        private void AbortCurrentState()
        {
            if (_typeRoutine is not null)
            {
                _soundManager.PostEvent("Adventure_DialogueTypingEnd");
                StopCoroutine(_typeRoutine);
                _typeRoutine = null;
                _loreText.maxVisibleCharacters = int.MaxValue;
                _textCanvasGroup.alpha = 1f;
                StartContinueIconBlink();
                return;
            }

            ForceHide();
        }

        /// <summary>
        /// Undoes the input hookups from Show, stops typing and voice-over, and slides the bars
        /// back off screen. The container is deactivated only when the 0.5-second text fade
        /// finishes. A playSound of false skips the end sound.
        /// </summary>
        public void ForceHide(bool playSound = true)
        {
            _inputManager.OnControlsChanged -= HandleControlsChanged;

            IScreenInputResponse response = _inputManager.Screen.Primary;
            response.OnClick = (Action)Delegate.Remove(response.OnClick, new Action(AbortCurrentState));
            _inputManager.Unregister(this);

            if (playSound)
                _soundManager.PostEvent("Adventure_LetterboxStorySequence_End");

            if (_typeRoutine is not null)
                StopCoroutine(_typeRoutine);

            if (_voiceOverController is not null)
            {
                _voiceOverController.Stop();
                _voiceOverController = null;
            }

            _typeRoutine = null;
            // Clicks pass through again at once, while the hide animations are still running.
            _uIBlocker.Active = false;

            float duration = 0.5f;
            _topLetterbox.rectTransform.DOAnchorPos(new Vector2(0, _topLetterbox.rectTransform.rect.height), duration);
            _bottomLetterbox.rectTransform.DOAnchorPos(new Vector2(0, -_bottomLetterbox.rectTransform.rect.height), duration);
            _gradients.DOFade(0f, duration);
            _textCanvasGroup.DOFade(0f, 0.5f).OnComplete(() => { _container.gameObject.SetActive(false); });

            // The caller's Async completes right away, not when the fade ends.
            if (_loreAsync is not null)
            {
                _loreAsync.Complete();
                _loreAsync = null;
            }
        }

        /// <summary>
        /// The icon is fetched asynchronously, and the sprite is assigned whenever the Wait
        /// callback runs.
        /// </summary>
        private void HandleControlsChanged()
        {
            _menuIconFactory.GetInputIcon(InputType.LeftMouseClickOrConfirm).Wait(sprite =>
            {
                _continueIcon.sprite = sprite;
            });
        }

        /// <summary>
        /// Alpha is reset to 0, then after a one-second delay it swings between 0 and 1 every half
        /// second with no end. TypeText kills this loop when the panel is shown again.
        /// </summary>
        private void StartContinueIconBlink()
        {
            _continueIcon.color = _continueIcon.color.With(alpha: 0);
            _continueIcon.DOFade(1f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetDelay(1f);
        }
    }
}
