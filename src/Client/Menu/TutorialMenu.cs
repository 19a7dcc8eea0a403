/*
 * Shows one tutorial entry, picked from the manifest by tutorial type, input mode, gamepad type
 * and platform. The entry appears either as a paged slide show in this menu's own panel or through
 * TutorialSimplePopup. Open resets state, loads the entry, registers input on the tooltip layer,
 * pushes a selection layer and returns an Async that Close completes. In slide show mode, paging
 * clamps the page index; UpdatePage then refreshes the page counter and buttons, loads the page
 * sprite through Addressables and types out the description in a coroutine. Every loaded sprite
 * handle is kept in a list until Close releases them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fennelia.AddressablesManagement;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class TutorialMenu : MonoBehaviour, ITutorialMenu
    {
        [Header("UI references")]
        [SerializeField] private GameObject _topContainer;
        [SerializeField] private CanvasGroup _panelCanvasGroup;
        [SerializeField] private RectTransform _panelRect;
        [SerializeField] private Image _tutorialEntryImage;
        [SerializeField] private UITextMesh _tutorialEntryHeaderText;
        [SerializeField] private UITextMesh _tutorialEntryDescriptionText;
        [SerializeField] private UIButton _pageLeftButton;
        [SerializeField] private UIButton _pageRightButton;
        [SerializeField] private UITextMesh _pageText;
        [SerializeField] private GameObject _pageFlipperContainer;
        [SerializeField] private UIToggle _tutorialsToggle;
        [SerializeField] private UIButton _closeButton;
        [SerializeField] private TutorialSimplePopup _simplePopup;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Scrollbar _scrollbar;
        [SerializeField] private UISelectionLayer _selectionLayer;
        [Inject] private ITutorialManager _tutorialManager;
        [Inject] private IInputManager _inputManager;
        [Inject] private ILocalizationHandler _localization;
        [Inject] private ISoundManager _soundManager;
        [Inject] private ITutorialManifest _tutorialManifest;
        [Inject] private IUISelectionLayerStack _selectionLayerStack;
        [Inject] private PlatformInformation _platformInformation;

        /// <summary>
        /// Pending completion for the current Open; IsOpen reports whether it is set.
        /// </summary>
        private Async _async;
        private int _currentPage = 0;
        private ITutorialEntry _currentTutorial;
        /// <summary>
        /// The panel's laid-out position, read in Start; the slide show intro animates back to this
        /// point.
        /// </summary>
        private Vector2 _visiblePosition;
        /// <summary>
        /// Holds every sprite handle loaded while the menu is open, including pages visited again,
        /// so they can all be released together on Close.
        /// </summary>
        private List<IRefCountedAsset<Sprite>> _loadedSlideShowSprites = new List<IRefCountedAsset<Sprite>>(4);
        /// <summary>
        /// Latches true once the last page has been shown. While false, the close button stays
        /// disabled.
        /// </summary>
        private bool hasSeenLastPage;

        void Start()
        {
            _visiblePosition = _panelRect.anchoredPosition;

            _topContainer.SetActive(false);
            _closeButton.OnClicked += HandleClosedClicked;
            _tutorialsToggle.OnToggleValueChanged += HandleTutorialsToggleValueChanged;
            _pageLeftButton.OnClicked += HandleLeftClicked;
            _pageRightButton.OnClicked += HandleRightClicked;
            _simplePopup.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            _closeButton.OnClicked -= HandleClosedClicked;
            _tutorialsToggle.OnToggleValueChanged -= HandleTutorialsToggleValueChanged;
            _pageLeftButton.OnClicked -= HandleLeftClicked;
            _pageRightButton.OnClicked -= HandleRightClicked;
        }

        public bool IsOpen => _async != null;

        public Async Open(TutorialType tutorialType)
        {
            _topContainer.SetActive(true);

            // The close button stays disabled until the last page is seen. LoadTutorial and
            // UpdatePage set hasSeenLastPage and apply it.
            _closeButton.Interactable = false;

            hasSeenLastPage = false;

            LoadTutorial(tutorialType);

            _tutorialsToggle.ToggleValue = _tutorialManager.TutorialsEnabled;

            // Moving the container to the last sibling draws it above its siblings.
            _topContainer.transform.SetAsLastSibling();

            _inputManager.AddInputCallback(InputLevel.Menu_TooltipLayer, InputActions.UI.ExitMenu, Close);

            // On gamepad, both horizontal navigation and SwitchTab turn pages, and UIExtraButton2
            // flips whichever tutorials toggle is visible.
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.Menu_TooltipLayer,
                    ClickAxisCallback.Horizontal(InputActions.UI.Navigate, HandleOnHorizontal));
                _inputManager.AddInputCallback(InputLevel.Menu_TooltipLayer,
                    new ClickAxisCallback(InputActions.UI.SwitchTab, HandleOnHorizontal));

                _closeButton.SetInputIcon(InputActions.UI.Confirm);
                _simplePopup.OkButton.SetInputIcon(InputActions.UI.Confirm);

                _inputManager.AddInputCallback(InputLevel.Menu_TooltipLayer, InputActions.Gamepad.UIExtraButton2, HandleToggleTutorial);

                _tutorialsToggle.SetInputIcon(InputActions.Gamepad.UIExtraButton2);
                _simplePopup.Toggle.SetInputIcon(InputActions.Gamepad.UIExtraButton2);
            }

            _soundManager.PostEvent("Common_TutorialOpen");

            _selectionLayerStack.Push(_selectionLayer);

            _async = new Async();
            return _async;
        }

        private void HandleLeftClicked()
        {
            HandleOnHorizontal(-1);
        }

        private void HandleRightClicked()
        {
            HandleOnHorizontal(1);
        }

        /// <summary>
        /// Only slide shows page. For example, with 3 pages on index 2 and direction +1, Clamp(3,
        /// 0, 2) gives 2, which is unchanged, so UpdatePage is not called.
        /// </summary>
        private void HandleOnHorizontal(int direction)
        {
            if (_currentTutorial.Layout != TutorialLayout.SlideShow)
            {
                return;
            }

            var newPage = Mathf.Clamp(_currentPage + direction, 0, _currentTutorial.SlideShowPages.Count - 1);
            if (newPage != _currentPage)
            {
                _currentPage = newPage;
                UpdatePage();
            }
        }
        
        private void UpdatePage()
        {
            // Stops the previous page's typing coroutine and image fade before new ones start.
            StopAllCoroutines();
            _tutorialEntryImage.DOKill();

            // Scrolls the description back to the top.
            _scrollRect.verticalNormalizedPosition = 1.0f;
            // Ends the typing sound in case the previous page's typing was cut short.
            _soundManager.PostEvent("Adventure_DialogueTypingEnd");

            if (_currentTutorial.SlideShowPages.Count == 0)
            {
                Debug.LogError($"No pages in tutorial ({(TutorialType)_currentTutorial.Id}). This needs to be looked at by a developer!");
                Close();
                return;
            }

            // Shown one-based: index 0 of 3 pages reads "1/3".
            _pageText.Text = (_currentPage + 1) + "/" + _currentTutorial.SlideShowPages.Count;

            _pageLeftButton.Interactable = _currentPage > 0;
            _pageRightButton.Interactable = _currentPage < _currentTutorial.SlideShowPages.Count - 1 && _currentTutorial.SlideShowPages.Count > 1;

            // Once set, the latch stays true even when paging back.
            if (!hasSeenLastPage)
            {
                hasSeenLastPage = _currentPage == _currentTutorial.SlideShowPages.Count - 1;
            }
            
            _closeButton.Interactable = hasSeenLastPage;

            // The image stays invisible until its sprite loads, then fades to white over 0.25 s.
            _tutorialEntryImage.color = Color.clear;

            if (_currentPage < 0 || _currentPage > _currentTutorial.SlideShowPages.Count)
            {
                Debug.LogError($"Slide show page index out of bounds for tutorial ({(TutorialType)_currentTutorial.Id}). This needs to be looked at by a developer! Current page: {_currentPage}, max page: {_currentTutorial.SlideShowPages.Count}");
                Close();
                return;
            }

            var page = _currentTutorial.SlideShowPages[_currentPage];

            var spriteReference = page.SpriteReference;
            if (spriteReference != null && spriteReference.RuntimeKeyIsValid())
            {
                // The load callback assigns the sprite and records the handle so Close can release
                // it.
                Async.LoadAssetReference(spriteReference).Wait(assetRef =>
                {
                    _tutorialEntryImage.sprite = assetRef.Value;
                    _tutorialEntryImage.DOColor(Color.white, 0.25f);

                    _loadedSlideShowSprites.Add(assetRef);
                });
            }
            else
            {
                Debug.LogError($"No valid key or null reference when loading tutorial image for:{(TutorialType)_currentTutorial.Id}. This needs to be looked at by a developer!");
            }

            StartCoroutine(TypeText(_localization.GetText(page.DescriptionKey)));
        }

        /// <summary>
        /// Reveals the text gradually. Each step adds Time.deltaTime × 2000 characters, floored, so
        /// a step of 0.02 s reveals 40 more characters. It waits for a fixed update between steps
        /// and posts the typing-end sound once the whole text is visible.
        /// </summary>
        IEnumerator TypeText(string text)
        {
            _tutorialEntryDescriptionText.maxVisibleCharacters = 0;
            _tutorialEntryDescriptionText.text = text;
	
            var visibleLetters = 0f;
            _soundManager.PostEvent("Adventure_DialogueTypingStart");
            while (visibleLetters < text.Length)
            {
                visibleLetters += (Time.deltaTime * 2000f);
                _tutorialEntryDescriptionText.maxVisibleCharacters = Mathf.FloorToInt(visibleLetters);
                yield return new WaitForFixedUpdate();
            }
            _soundManager.PostEvent("Adventure_DialogueTypingEnd");
            
        }

        private void LoadTutorial(TutorialType tutorialType)
        {
            _currentPage = 0;
            // A missing manifest entry throws. This happens after Open has already activated the
            // top container, but before any input callbacks are registered.
            _currentTutorial =
                _tutorialManifest.GetEntry((ushort)tutorialType, _inputManager.CurrentInputMode, _inputManager.CurrentGamepadType, _platformInformation.Platform) ??
                throw new ArgumentOutOfRangeException(nameof(tutorialType), "Missing implementation for tutorial type", null);

            // Both views are hidden first, and then the entry's layout shows exactly one of them.
            _panelRect.gameObject.SetActive(false);
            _simplePopup.gameObject.SetActive(false);
            
            switch (_currentTutorial.Layout)
            {
                case TutorialLayout.SlideShow:
                {
                    // The panel starts 200 units above its resting spot and transparent, then
                    // slides down and fades in over 0.2 s after a 0.2 s delay.
                    var startPosition = new Vector2(_visiblePosition.x, _visiblePosition.y + 200f);
                    _panelCanvasGroup.alpha = 0;
                    _panelRect.anchoredPosition = startPosition;

                    _panelRect.gameObject.SetActive(true);

                    _panelRect.DOAnchorPosY(_visiblePosition.y, 0.2f).SetDelay(0.2f).SetEase(Ease.OutExpo);
                    _panelCanvasGroup.DOFade(1, 0.2f).SetDelay(0.2f);
        
                    _tutorialEntryHeaderText.Text = _localization.GetText(_currentTutorial.Header);

                    _pageFlipperContainer.SetActive(_currentTutorial.SlideShowPages.Count > 1);
                    // A single-page slide show starts with the latch set, so it can be closed at
                    // once. Zero pages makes UpdatePage log an error and close.
                    hasSeenLastPage = _currentTutorial.SlideShowPages.Count <= 1;
                    
                    UpdatePage();
                    break;
                }
                case TutorialLayout.Simple:
                {
                    _simplePopup.gameObject.SetActive(true);
                    hasSeenLastPage = true;
                    // When the popup's Async completes, through its OK button or Hide, this menu
                    // closes too.
                    _simplePopup.Show(_localization.GetText(_currentTutorial.Header),
                        _localization.GetText(_currentTutorial.SimpleDescriptionKey), _tutorialManager).Wait(Close);

                    break;
                }
            }
        }

        private void HandleClosedClicked()
        {
            Close();
        }
        
        /// <summary>
        /// Flips the toggle of whichever layout is showing, and that toggle's own handler stores
        /// the setting.
        /// </summary>
        private void HandleToggleTutorial()
        {
            switch (_currentTutorial.Layout)
            {
                case TutorialLayout.SlideShow:
                {
                    _tutorialsToggle.ToggleValue = !_tutorialsToggle.ToggleValue;
                    break;
                }
                case TutorialLayout.Simple:
                {
                    _simplePopup.Toggle.ToggleValue = !_simplePopup.Toggle.ToggleValue;
                    break;
                }
            }
        }

        private void HandleTutorialsToggleValueChanged()
        {
            _tutorialManager.TutorialsEnabled = _tutorialsToggle.ToggleValue;
        }

        /// <summary>
        /// Hiding the simple popup completes its Async, which calls Close again from inside this
        /// call. The check on _async makes sure the menu's Async is completed only once across the
        /// nested calls.
        /// </summary>
        public void Close()
        {
            ReleaseLoadedSprites();
            
            StopAllCoroutines();

            if (_currentTutorial?.Layout == TutorialLayout.Simple)
            {
                //Close the simple menu if it is still open! So the other tutorials can show
                _simplePopup.Hide();
            }

            _inputManager.Unregister(this);

            _topContainer.SetActive(false);

            if (_selectionLayerStack.IsLayerOnStack(_selectionLayer))
            {
                _selectionLayerStack.Pop(_selectionLayer);
            }

            if (_async != null && _async.IsCompleted == false)
            {
                _soundManager.PostEvent("Adventure_DialogueTypingEnd");
                // The field is cleared before Complete, so IsOpen is already false when a
                // continuation runs and may call Open again.
                var completedAsync = _async;
                _async = null;
                completedAsync.Complete();
            }
        }

        /// <summary>
        /// Releases each ref-counted sprite handle and clears the sprite from the image.
        /// </summary>
        private void ReleaseLoadedSprites()
        {
            foreach (var refAsset in _loadedSlideShowSprites)
            {
                refAsset.Release();
            }

            _loadedSlideShowSprites.Clear();

            _tutorialEntryImage.sprite = null;
        }
    }
}
