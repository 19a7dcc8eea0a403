/*
 * Shows a plain story panel. Show registers cutscene-level input, sets the header and body, and
 * starts TypeText, which begins revealing the body at once at 43 characters per second and posts
 * the optional voice-over. A first click or confirm while typing shows the full text, and the next
 * one calls ForceHide. ForceHide removes the input hooks, fades out the whole canvas group, stops
 * the voice-over and completes the Async handed out by Show. No bar animation or start and end
 * sequence sounds are involved, only the typing sounds.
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
    public class StoryText : MonoBehaviour, IStoryText
    {
        private Async _loreAsync;

        [SerializeField] private UITransform _container;
        [SerializeField] private UITextMesh _loreText;
        [SerializeField] private UITransform _textContainer;
        [SerializeField] private UITextMesh _titleText;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private CanvasGroup _headerCanvasGroup;
        [SerializeField] private Image _continueIcon;

        [Inject] private ISoundManager _soundManager;
        [Inject] private IInputManager _inputManager;
        [Inject] private IMenuIconFactory _menuIconFactory;

        /// <summary>
        /// Non-null only while TypeText runs. AbortCurrentState uses it to decide between finishing
        /// the typing and hiding the panel.
        /// </summary>
        private Coroutine _typeRoutine;
        private IEventController _voiceOverController;

        private void Awake()
        {
            _container.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (_inputManager is not null)
                _inputManager.OnControlsChanged -= HandleControlsChanged;
        }

        public Async Show(string localizedHeader, string localizedBody, string soundKey)
        {
            IScreenInputResponse response = _inputManager.Screen.Primary;
            // The handler is removed before it is added, so repeated Show calls leave a single
            // AbortCurrentState on the click delegate.
            response.OnClick = (Action)Delegate.Combine(Delegate.Remove(response.OnClick, new Action(AbortCurrentState)), new Action(AbortCurrentState));
            _inputManager.Unregister(this);
            _inputManager.AddInputCallback(InputLevel.Cutscene, InputActions.UI.ExitMenu, AbortCurrentState);
            _inputManager.AddInputCallback(InputLevel.Cutscene, InputActions.UI.Confirm, AbortCurrentState);
            _inputManager.OnControlsChanged += HandleControlsChanged;
            HandleControlsChanged();

            _container.gameObject.SetActive(true);
            // Stops a hide fade that may still be running, whose completion callback would
            // otherwise deactivate the container just activated.
            _canvasGroup.DOKill();
            
            if (_loreAsync is not null)
                _loreAsync.Complete();

            _loreAsync = new Async();

            // An empty header is hidden through alpha alone, so it still keeps its place in the
            // layout.
            _headerCanvasGroup.alpha = localizedHeader.Length > 0 ? 1 : 0;
            _titleText.Text = localizedHeader.ToUpper();

            _loreText.Text = localizedBody;
            // The layout is built for the full body before the reveal limits which characters are
            // drawn.
            _textContainer.RebuildLayout();

            if (_typeRoutine is not null)
                StopCoroutine(_typeRoutine);

            _typeRoutine = StartCoroutine(TypeText(localizedBody, soundKey));

            return _loreAsync;
        }

        private IEnumerator TypeText(string text, string soundKey)
        {
            _loreText.maxVisibleCharacters = 0;
            // The coroutine runs synchronously up to its first yield, so the panel is fully opaque
            // again before Show returns.
            _canvasGroup.alpha = 1f;
            _loreText.maxVisibleCharacters = 0;

            _continueIcon.color = _continueIcon.color.With(alpha: 0);

            if (!string.IsNullOrEmpty(soundKey))
                _voiceOverController = _soundManager.PostEvent(soundKey);

            float visibleLetters = 0f;

            _soundManager.PostEvent("Adventure_DialogueTypingStart");
            while (visibleLetters < text.Length)
            {
                // For example, a 129-character body finishes in about three seconds. An empty body
                // skips the loop entirely.
                visibleLetters += Time.deltaTime * 43;
                _loreText.maxVisibleCharacters = Mathf.FloorToInt(visibleLetters);
                yield return new WaitForFixedUpdate();
            }

            StartContinueIconBlink();

            // Clearing the routine here makes the next click or confirm hide the panel.
            _typeRoutine = null;
            _soundManager.PostEvent("Adventure_DialogueTypingEnd");
        }

        private void AbortCurrentState()
        {
            // Unity reports a destroyed component as null. An input callback still held after this
            // object is destroyed returns here instead of touching destroyed objects.
            if (this == null)
            {
                return;
            }

            if (_typeRoutine is not null)
            {
                _soundManager.PostEvent("Adventure_DialogueTypingEnd");
                StopCoroutine(_typeRoutine);
                _typeRoutine = null;
                // int.MaxValue lifts the reveal limit. The canvas group is already opaque from
                // TypeText, so alpha is not touched.
                _loreText.maxVisibleCharacters = int.MaxValue;
                StartContinueIconBlink();
                return;
            }

            ForceHide();
        }

        public void ForceHide()
        {
            IScreenInputResponse response = _inputManager.Screen.Primary;
            response.OnClick = (Action)Delegate.Remove(response.OnClick, new Action(AbortCurrentState));
            _inputManager.OnControlsChanged -= HandleControlsChanged;
            _inputManager.Unregister(this);

            if (_typeRoutine is not null)
                StopCoroutine(_typeRoutine);

            _typeRoutine = null;

            // Kills the endless blink loop so it does not keep running on the hidden icon.
            _continueIcon.DOKill();
            // The container is deactivated only after the half-second fade, while the Async below
            // completes immediately.
            _canvasGroup.DOFade(0f, 0.5f).OnComplete(() => { _container.gameObject.SetActive(false); });

            if (_voiceOverController is not null)
            {
                _voiceOverController.Stop();
                _voiceOverController = null;
            }

            if (_loreAsync is not null)
            {
                _loreAsync.Complete();
                _loreAsync = null;
            }
        }

        private void StartContinueIconBlink()
        {
            // Alpha is reset to 0 and then swings between 0 and 1 every half second with no end
            // and no delay.
            _continueIcon.color = _continueIcon.color.With(alpha: 0);
            _continueIcon.DOFade(1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        private void HandleControlsChanged()
        {
            _menuIconFactory.GetInputIcon(InputType.LeftMouseClickOrConfirm).Wait(sprite =>
            {
                _continueIcon.sprite = sprite;
            });
        }
    }
}
