/*
 * A single reusable yes/no popup that reports its answer through an Async<bool>. Show picks which
 * buttons appear, registers input callbacks that suit the current input mode, fills in localized
 * text, positions the panel near a screen point and animates it in. The yes and no buttons, a drag
 * outside the main container, a secondary screen click, the registered input actions and
 * ForceClose all end in Close. Close hides the popup and completes the pending result. The _async
 * field also works as the open flag: Show refuses while it is set, and Close clears it.
 */
using DG.Tweening;
using Fennelia.AddressablesManagement;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class ConfirmPopup : MonoBehaviour
    {
        [SerializeField] private UITextMesh _title;
        [SerializeField] private UITextMesh _description;
        [SerializeField] private CanvasGroup _topCanvasGroup;
        [SerializeField] private UIButton _yesButton;
        [SerializeField] private UIButton _noButton;
        [SerializeField] private UITextMesh _gamepadLabel;
        [SerializeField] private UITransform _buttonContainer;
        [SerializeField] private UITransform _mainContainer;
        [SerializeField] private RectTransform _tweenContainer;
        [SerializeField] private UISelectionLayer _selectionLayer;

        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IInputManager _inputManager;
        [Inject] private ISoundManager _soundManager;
        [Inject] private IUISelectionLayerStack _selectionLayerStack;
        [Inject] private IClientSettings _clientSettings;

        /// <summary>
        /// Pending answer for the current Show; it is non-null exactly while the popup is open.
        /// </summary>
        private Async<bool> _async;

        void Awake()
        {
            // Show assigns _async before it first activates the object, so when Awake runs from
            // that activation the popup stays visible; any other first activation hides it at
            // once.
            if (_async == null)
            {
                gameObject.SetActive(false);
            }

            _yesButton.OnClicked += HandleYesClicked;
            _noButton.OnClicked += HandleNoClicked;
            _mainContainer.OnDraggedOutside += HandleClickedOutside;
            // This subscription lasts for the popup's whole lifetime, so a secondary click while
            // the popup is closed still reaches Close; with no pending answer it only hides the
            // object and completes nothing.
            _inputManager.Screen.Secondary.OnClick += HandleSecondaryClick;
        }

        private void HandleClickedOutside()
        {
            HandleNoClicked();
        }

        void OnDestroy()
        {
            _yesButton.OnClicked -= HandleYesClicked;
            _noButton.OnClicked -= HandleNoClicked;
            _mainContainer.OnDraggedOutside -= HandleClickedOutside;
            _inputManager.Screen.Secondary.OnClick -= HandleSecondaryClick;
        }

        private void HandleSecondaryClick()
        {
            Close(false);
        }

        private void HandleYesClicked()
        {
            Close(true);
        }

        private void HandleNoClicked()
        {
            Close(false);
        }

        /// <summary>
        /// Pops the selection layer only if it is still on the stack, so calling Close again does
        /// not pop twice.
        /// </summary>
        void Close(bool result)
        {
            if (_selectionLayerStack.IsLayerOnStack(_selectionLayer))
            {
                _selectionLayerStack.Pop(_selectionLayer);
            }

            gameObject.SetActive(false);

            _inputManager.Unregister(this);

            // The field is cleared before Complete, so a continuation that opens the popup again
            // is not rejected as already open, and a second Close completes nothing.
            var tempAsync = _async;
            _async = null;
            tempAsync?.Complete(result);
        }

        /// <summary>
        /// Shows both buttons; the variants below differ only in the showConfirm and showDeny flags
        /// passed on.
        /// </summary>
        public Async<bool> Show(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp = true, InputLevel inputLevel = InputLevel.Menu_Interactions)
        {
            return Show(titleKey, descriptionKey, screenPosition, animateUp, true, true, inputLevel);
        }

        public Async<bool> ShowConfirmOnly(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp = true, InputLevel inputLevel = InputLevel.Menu_Interactions)
        {
            return Show(titleKey, descriptionKey, screenPosition, animateUp, true, false, inputLevel);
        }
        public Async<bool> ShowDenyOnly(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp = true, InputLevel inputLevel = InputLevel.Menu_Interactions)
        {
            return Show(titleKey, descriptionKey, screenPosition, animateUp, false, true, inputLevel);
        }

        public Async<bool> ShowButtonLess(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp = true, InputLevel inputLevel = InputLevel.Menu_Interactions)
        {
            return Show(titleKey, descriptionKey, screenPosition, animateUp, false, false, inputLevel);
        }

        private Async<bool> Show(string titleKey, string descriptionKey, Vector2 screenPosition, bool animateUp, bool showConfirm, bool showDeny, InputLevel inputLevel)
        {
            // A second request while open gets an answer that is already false, and the open popup
            // is left unchanged.
            if (_async != null)
            {

                Debug.LogError("Confirm menu already open");
                return Async<bool>.MakePrecompleted(false);
            }

            _yesButton.Active = showConfirm;
            _noButton.Active = showDeny;
            _buttonContainer.Active = showConfirm || showDeny;

            _soundManager.PostEvent("Common_ConfirmPopupEnter");

            // With keyboard and mouse the button row is shown; on gamepad a text label listing the
            // input actions is shown instead.
            _buttonContainer.Active = _inputManager.CurrentInputMode == InputMode.KBM;
            _gamepadLabel.Active = _inputManager.CurrentInputMode == InputMode.Gamepad;
            
            if (_inputManager.CurrentInputMode == InputMode.KBM)
            {
                // ExitMenu always answers no.
                _inputManager.AddInputCallback(inputLevel, InputActions.UI.ExitMenu, HandleNoClicked);
                // A popup that offers only deny closes on Confirm as well, but as a deny.
                _inputManager.AddInputCallback(inputLevel, InputActions.UI.Confirm, showConfirm || !showDeny ? HandleYesClicked : HandleNoClicked);
            }
            else
            {
                // The builder comes from a pool and goes back when the scope ends; setting Length
                // to 0 clears any text left over from earlier use.
                using var _ = GenericPool<System.Text.StringBuilder>.Get(out var gamepadInputSb);
                gamepadInputSb.Length = 0;

                // With no buttons, Confirm answers yes and Cancel answers no, and the label stays
                // empty.
                if (!showConfirm && !showDeny)
                {
                    _inputManager.AddInputCallback(inputLevel, InputActions.UI.Confirm, HandleYesClicked);
                    _inputManager.AddInputCallback(inputLevel, InputActions.UI.Cancel, HandleNoClicked);
                }
                else
                {
                    if (showConfirm)
                    {
                        _inputManager.AddInputCallback(inputLevel, InputActions.Gamepad.UIExtraButton1, HandleYesClicked);

                        // With both buttons the label reads as the extra-button tag, "Confirm",
                        // two spaces, then the cancel tag and "Cancel", each word tinted green or
                        // red.
                        gamepadInputSb.Append(UIStringCache.GetInputActionTag(InputActions.Gamepad.UIExtraButton1));
                        gamepadInputSb.Append(' ');
                        gamepadInputSb.Append(_localizationHandler.GetText("Common/Confirm").StatsGreen());
                    }
                    if (showDeny)
                    {
                        _inputManager.AddInputCallback(inputLevel, InputActions.UI.Cancel, HandleNoClicked);

                        if (showConfirm)
                        {
                            gamepadInputSb.Append(' ');
                            gamepadInputSb.Append(' ');
                        }

                        gamepadInputSb.Append(UIStringCache.GetInputActionTag(InputActions.UI.Cancel));
                        gamepadInputSb.Append(' ');
                        gamepadInputSb.Append(_localizationHandler.GetText("Common/Cancel").SoftRed());
                    }
                }
                
                _gamepadLabel.SetText(gamepadInputSb);
            }

            // Must be set before SetActive(true) so that Awake, on the first activation, sees a
            // pending answer and does not hide the popup.
            _async = new Async<bool>();

            gameObject.SetActive(true);

            _selectionLayerStack.Push(_selectionLayer);

            _title.Text = _localizationHandler.GetText(titleKey);
            _description.Text = _localizationHandler.GetText(descriptionKey);

            // The height is at least 360, and the shift is 20% of it. For example, a container 300
            // tall gives max(360, 300) = 360, so the shift is 72. The panel moves down by 72 when
            // the point is in the upper half of the screen, and up by 72 otherwise. The shift is
            // applied only when the UI size setting is Default or larger.
            var buttonHeight = Mathf.Max(360f, _mainContainer.SizeDelta.y);
            var offset = new Vector2(0.0f, 0.0f);
            if (_clientSettings.UISize >= UISize.Default)
            {
                offset = screenPosition.y > Screen.height / 2
                    ? new Vector2(0, (float)buttonHeight * 0.2f * -1)
                    : new Vector2(0, (float)buttonHeight * 0.2f);
            }

            _topCanvasGroup.transform.position = screenPosition + offset;

            // Fades from fully transparent to opaque over 0.2 s.
            _topCanvasGroup.alpha = 0f;
            _topCanvasGroup.DOFade(1f, 0.2f);

            // Moves the inner container 200 units below its current spot when animateUp is set, or
            // 200 above it otherwise, then eases its y back to 0. It therefore always ends at y 0,
            // however it started.
            _tweenContainer.anchoredPosition += animateUp ? Vector2.down * 200f : Vector2.up * 200f;
            _tweenContainer.DOAnchorPosY(0f, 0.2f).SetEase(Ease.OutCubic);

            return _async;
        }

        /// <summary>
        /// Completes any pending answer with false.
        /// </summary>
        public void ForceClose()
        {
            Close(false);
        }
    }
}
