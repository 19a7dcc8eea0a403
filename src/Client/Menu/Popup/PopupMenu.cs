/*
 * Drives a single modal popup that can show a message with one button, ask a two-button question
 * with an optional troop portrait, or ask for text input. Each of the three show methods first
 * resolves any still-pending request. It then restyles the shared UI for a faction or generic
 * look, registers confirm and cancel input callbacks, pushes its selection layer and returns a
 * fresh Async. The button handlers later complete that Async. Only one request is held at a time,
 * in _async; a handler clears it, pops the layer and unregisters input before completing. Open and
 * close sounds use per-call overrides, falling back to the Settings defaults.
 */
using System;
using System.Linq;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu.Popup
{
    public class PopupMenu : IPopupMenu
    {
        public bool ShowOnStart => false;

        public bool Active
        {
            get { return _settings.ContainerTransform.Active; }
            // Showing only toggles the two transforms. Hiding also undoes what the show methods
            // set up: the selection layer is popped only when it is on the stack, and input
            // callbacks are released through Unregister(this).
            set
            {
                _settings.ContainerTransform.Active = value;
                _settings.UIBlockerTransform.Active = value;
                if (!value)
                {
                    if (_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
                    {
                        _selectionLayerStack.Pop(_settings.SelectionLayer);
                    }
                    _inputManager.Unregister(this);
                }
            }
        }

        /// <summary>
        /// Scene references and default sound keys the popup works on; PopupMenuInstaller fills one
        /// instance from its inspector fields.
        /// </summary>
        public class Settings
        {
            public virtual Transform TopContainer { get; set; }
            public virtual CanvasGroup CanvasGroup { get; set; }
            
            public virtual IUIImage GenericBackgroundSprite { get; set; }
            public virtual IUITransform ContainerTransform { get; set; }
            public virtual IUITransform UIBlockerTransform { get; set; }
            public virtual IUIImage BackgroundImage { get; set; }
            public virtual IUITransform HeaderTextTransform { get; set; }
            public virtual IUITextMesh HeaderText { get; set; }
            public virtual GameObject MessageDividerLine { get; set; }
            public virtual IUITextMesh MessageText { get; set; }
            public virtual IUIButton PositiveButton { get; set; }
            public virtual IUIButton NegativeButton { get; set; }
            public virtual UITextMeshInputField InputField { get; set; }
            public virtual String DefaultOpenSoundKey { get; set; }
            public virtual String DefaultCloseSoundKey { get; set; }
            public virtual FactionUIController FactionUIController { get; set; }
            public virtual GameObject FactionBackground { get; set; }
            public virtual GameObject[] NonFactionUIElements { get; set; }
            public virtual Image GamePanel { get; set; }
            public virtual TeamColorController TeamColorController { get; set; }
            public virtual UITransform PortraitContainer { get; set; }
            public virtual UITransform PortraitPrefabContainer { get; set; }
            public virtual UISelectionLayer SelectionLayer { get; set; }
        }

        [Inject]
        public PopupMenu(Settings settings, IAsyncTaskProcessor asyncTaskProcessor, ISoundManager soundManager, IInputManager inputManager, IFactionLookup factionLookup, ITroopLookup troopLookup, ILocalizationHandler localizationHandler, IUISelectionLayerStack selectionLayerStack)
        {
            _settings = settings;
            _asyncTaskProcessor = asyncTaskProcessor;
            _soundManager = soundManager;
            _inputManager = inputManager;
            _factionLookup = factionLookup;
            _troopLookup = troopLookup;
            _localizationHandler = localizationHandler;
            _selectionLayerStack = selectionLayerStack;
            // This runs the Active setter, so every Settings reference used there must already be
            // set. Right after construction the popup is hidden with no layer or input callbacks
            // registered.
            Active = false;
        }

        /// <summary>
        /// Hooks the button and link events. The input-field change event is hooked per AskForInput
        /// call instead and is removed by either button handler.
        /// </summary>
        public void Initialize()
        {
            _settings.PositiveButton.OnClicked += HandlePositiveButtonClicked;
            _settings.NegativeButton.OnClicked += HandleNegativeButtonClicked;
            _settings.MessageText.OnLinkClicked += HandleLinkClicked;
        }

        private void HandleLinkClicked(string linkURL)
        {
            Application.OpenURL(linkURL);
        }

        /// <summary>
        /// Removes all four handlers; removing the input-field handler when it was never added has
        /// no effect on a C# event.
        /// </summary>
        public void Dispose()
        {
            _settings.PositiveButton.OnClicked -= HandlePositiveButtonClicked;
            _settings.NegativeButton.OnClicked -= HandleNegativeButtonClicked;
            _settings.InputField.OnInputFieldChanged -= OnInputFieldChanged;
            _settings.MessageText.OnLinkClicked -= HandleLinkClicked;
        }

        /// <summary>
        /// Plays the per-call open sound passed to the last show method, else the Settings default;
        /// nothing plays when both are null or empty.
        /// </summary>
        public void OnOpened()
        {
            if (!String.IsNullOrEmpty(_overrideOpenSoundKey))
            {
                _soundManager.PostEvent(_overrideOpenSoundKey);
            }
            else if (!String.IsNullOrEmpty(_settings.DefaultOpenSoundKey))
            {
                _soundManager.PostEvent(_settings.DefaultOpenSoundKey);
            }
        }

        public void OnClosed()
        {
            if (!String.IsNullOrEmpty(_overrideCloseSoundKey))
            {
                _soundManager.PostEvent(_overrideCloseSoundKey);
            }
            else if (!String.IsNullOrEmpty(_settings.DefaultCloseSoundKey))
            {
                _soundManager.PostEvent(_settings.DefaultCloseSoundKey);
            }
            // Overrides are cleared after closing, so a later popup that passes no keys falls back
            // to the defaults instead of reusing these.
            _overrideOpenSoundKey = null;
            _overrideCloseSoundKey = null;
        }

        /// <summary>
        /// One-button variant: no portrait and a hidden negative button. The returned Async
        /// completes true when confirmed. It completes false when cancelled, because Cancel and
        /// ExitMenu still route to the negative handler, or when a newer popup interrupts it.
        /// </summary>
        public Async<AsyncResponse> ShowMessage(String header, String message, String button,
            Int32 factionIndex = -1, int teamColorId = -1, String openSoundKey = null, String closeSoundKey = null)
        {
            _settings.PortraitContainer.Active = false;
            
            // A request still pending is resolved as false with an explanatory text before this
            // one replaces it. _async is nulled first, so anything run by that completion sees no
            // pending request.
            if (_async != null && !_async.IsCompleted)
            {
                Async<AsyncResponse> overridenAsync = _async;
                _async = null;
                overridenAsync.Complete(new AsyncResponse(false, "This popup was interrupted by another popup. Create a queue system if you want to keep them."));
            }

            // Popped before the Push below so the layer never sits on the stack twice.
            if (_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
            {
                _selectionLayerStack.Pop(_settings.SelectionLayer);
            }
            // Moving the top container to the last sibling draws it above the other UI under the
            // same parent.
            _settings.TopContainer.SetAsLastSibling();
            
            // A negative factionIndex (the default -1) selects the generic look: faction
            // background off, game panel and non-faction elements on. An index of 0 or more does
            // the reverse.
            bool factionMenu = factionIndex >= 0;
            _settings.FactionBackground.SetActive(factionMenu);
            _settings.FactionUIController.SetFaction(factionIndex);
            _settings.TeamColorController.Color = teamColorId;
            _settings.GamePanel.enabled = !factionMenu;
            foreach (GameObject item in _settings.NonFactionUIElements)
            {
                item.SetActive(!factionMenu);
            }
            
            // Controller mode binds only Cancel, to the negative handler; other modes bind
            // ExitMenu to the negative handler and Confirm to the positive one.
            if (_inputManager.CurrentInputMode == InputMode.Controller)
            {
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.Cancel, HandleNegativeButtonClicked);
            }
            else
            {
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.ExitMenu, HandleNegativeButtonClicked);
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.Confirm, HandlePositiveButtonClicked);
            }

            _overrideOpenSoundKey = openSoundKey;
            _overrideCloseSoundKey = closeSoundKey;

            // Fresh request object that the button handlers complete; the caller waits on it.
            _async = new Async<AsyncResponse>();
            
            // Header and message are hidden when null or empty, and the divider follows the
            // message.
            _settings.HeaderText.Text = header;
            _settings.HeaderText.Active = !String.IsNullOrEmpty(header);
            _settings.MessageText.Text = message;
            _settings.MessageText.Active = !String.IsNullOrEmpty(message);
            _settings.MessageDividerLine.SetActive(!String.IsNullOrEmpty(message));
            _settings.PositiveButton.Active = true;
            _settings.PositiveButton.Interactable = true;
            _settings.PositiveButton.Text = button;
            _settings.NegativeButton.Active = false;
            // The hidden field is cleared because both button handlers pass its value on as the
            // response text.
            _settings.InputField.InputFieldValue = string.Empty;
            _settings.InputField.Active = false;
            _settings.PositiveButton.Interactable = true;
            // Focus defaults to the positive button once the layer is pushed.
            _settings.SelectionLayer.DefaultSelectable = _settings.PositiveButton.GetSelectable();
            _selectionLayerStack.Push(_settings.SelectionLayer);
            
            AnimateIn();
            return _async;
        }

        /// <summary>
        /// Fades the canvas group from 0 to 1 and slides the container up into place, both over 0.2
        /// seconds. The slide starts 10% of screen height below the current position, e.g. 108
        /// units on a 1080-pixel screen, and ends at anchored Y 0 with an OutCubic ease.
        /// </summary>
        private void AnimateIn()
        {
            _settings.CanvasGroup.alpha = 0f;
            _settings.CanvasGroup.DOFade(1f, 0.2f);
            
            _settings.ContainerTransform.AnchoredPosition += Vector2.down * (Screen.height * 0.1f);
            _settings.ContainerTransform.GetComponent<RectTransform>().DOAnchorPosY(0f, 0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                // Once the slide finishes, an active input field gets focus again.
                if (_settings.InputField.Active)
                {
                    _settings.InputField.ActivateInputField();
                }
            });
        }

        /// <summary>
        /// Shows one portrait for the highest-valued troop. Null hides the portrait container;
        /// otherwise the troops are sorted ascending with CompareByCost and the last entry is
        /// taken. Expects at least one element, since Last() throws on an empty sequence.
        /// </summary>
        private void SetupTroops(TroopReference[] troops)
        {
            _settings.PortraitContainer.Active = (troops != null);
            if (troops == null)
            {
                return;
            }
            troops.Sort(CompareByCost);
            TroopReference troop = troops.Last();
            // Earlier portraits are removed before the new sprite is instantiated under the same
            // container.
            _settings.PortraitPrefabContainer.DestroyAllChildren(false);
            _troopLookup.InstantiateUISprite(troop, _settings.PortraitPrefabContainer.MonoTransform, true, TroopReplacementMaterialType.Ignore).Wait(x =>
            {
                // Every team colour node on the instantiated sprite is set to colour -1 and then
                // has its component destroyed.
                foreach (ITeamColorNode node in x.GetComponentsInChildren<ITeamColorNode>())
                {
                    node.Color = -1;
                    GameObject.Destroy((Component)node);
                }
            });
        }

        /// <summary>
        /// Two-button variant; when troops are given, a portrait of the highest-valued one is
        /// added. Completes true for the positive button or Confirm, and false for the negative
        /// button, Cancel, ExitMenu or an interrupting popup.
        /// </summary>
        public Async<AsyncResponse> AskQuestion(String header, String message, String positiveButton, String negativeButton, 
            Int32 factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null, TroopReference[] troops = null)
        {
            if (_async != null && !_async.IsCompleted)
            {
                Async<AsyncResponse> overridenAsync = _async;
                _async = null;
                overridenAsync.Complete(new AsyncResponse(false, "This popup was interrupted by another popup. Create a queue system if you want to keep them."));
            }

            if (_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
            {
                _selectionLayerStack.Pop(_settings.SelectionLayer);
            }
            _settings.FactionUIController.SetFaction(factionIndex);
            _settings.TeamColorController.Color = teamColorId;
            SetupTroops(troops);
            
            _settings.TopContainer.SetAsLastSibling();
            bool factionMenu = factionIndex >= 0;
            _settings.FactionBackground.SetActive(factionMenu);
            _settings.GamePanel.enabled = !factionMenu;
            foreach (GameObject item in _settings.NonFactionUIElements)
            {
                item.SetActive(!factionMenu);
            }

            if (_inputManager.CurrentInputMode == InputMode.Controller)
            {
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.Cancel, HandleNegativeButtonClicked);
            }
            else
            {
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.ExitMenu, HandleNegativeButtonClicked);
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.Confirm, HandlePositiveButtonClicked);
            }
            
            _overrideOpenSoundKey = openSoundKey;
            _overrideCloseSoundKey = closeSoundKey;
            _async = new Async<AsyncResponse>();
            
            _settings.HeaderText.Text = header;
            _settings.HeaderText.Active = !String.IsNullOrEmpty(header);
            _settings.MessageText.Text = message;
            _settings.MessageText.Active = !String.IsNullOrEmpty(message);
            _settings.MessageDividerLine.SetActive(!String.IsNullOrEmpty(message));
            _settings.PositiveButton.Active = true;
            _settings.PositiveButton.Interactable = true;
            _settings.PositiveButton.Text = positiveButton;
            // Unlike ShowMessage, the negative button is visible here.
            _settings.NegativeButton.Active = true;
            _settings.NegativeButton.Text = negativeButton;
            _settings.InputField.InputFieldValue = string.Empty;
            _settings.InputField.Active = false;
            _settings.PositiveButton.Interactable = true;
            _settings.SelectionLayer.DefaultSelectable = _settings.PositiveButton.GetSelectable();
            _selectionLayerStack.Push(_settings.SelectionLayer);

            AnimateIn();
            return _async;
        }

        /// <summary>
        /// Text-input variant. The positive button starts non-interactable and is enabled by
        /// OnInputFieldChanged once the field holds non-whitespace text. On either completion the
        /// response text is the field's value.
        /// </summary>
        public Async<AsyncResponse> AskForInput(String header, String message, String positiveButton, String negativeButton,
            String inputTextPrepopulate = null, InputFieldContentType inputType = InputFieldContentType.Standard,
            Int32 factionIndex = -1, int teamColorId = -1, string openSoundKey = null, string closeSoundKey = null)
        {
            if (_async != null && !_async.IsCompleted)
            {
                Async<AsyncResponse> overridenAsync = _async;
                _async = null;
                overridenAsync.Complete(new AsyncResponse(false, "This popup was interrupted by another popup. Create a queue system if you want to keep them."));
            }

            if (_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
            {
                _selectionLayerStack.Pop(_settings.SelectionLayer);
            }
            
            _settings.PortraitContainer.Active = false;
            
            if (_inputManager.CurrentInputMode == InputMode.Controller)
            {
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.Cancel, HandleNegativeButtonClicked);
            }
            else
            {
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.ExitMenu, HandleNegativeButtonClicked);
                _inputManager.AddInputCallback(InputLevel.LayeredUI, InputActions.UI.Confirm, HandlePositiveButtonClicked);
            }

            _settings.TopContainer.SetAsLastSibling();
            
            bool factionMenu = factionIndex >= 0;
            _settings.FactionBackground.SetActive(factionMenu);
            _settings.FactionUIController.SetFaction(factionIndex);
            _settings.TeamColorController.Color = teamColorId;
            _settings.GamePanel.enabled = !factionMenu;
            foreach (GameObject item in _settings.NonFactionUIElements)
            {
                item.SetActive(!factionMenu);
            }

            _overrideOpenSoundKey = openSoundKey;
            _overrideCloseSoundKey = closeSoundKey;
            _async = new Async<AsyncResponse>();
            _settings.HeaderText.Text = header;
            _settings.HeaderText.Active = !String.IsNullOrEmpty(header);
            
            _settings.MessageText.Text = message;
            _settings.MessageText.Active = !String.IsNullOrEmpty(message);
            _settings.MessageDividerLine.SetActive(!String.IsNullOrEmpty(message));
            _settings.PositiveButton.Active = true;
            _settings.PositiveButton.Text = positiveButton;
            _settings.PositiveButton.Interactable = false;
            _settings.NegativeButton.Active = true;
            _settings.NegativeButton.Text = negativeButton;
            _settings.InputField.Active = true;
            // Content type is set before the prepopulated value is written.
            _settings.InputField.SetContentType(inputType);
            _settings.InputField.InputFieldValue = inputTextPrepopulate ?? string.Empty;
            _settings.SelectionLayer.DefaultSelectable = _settings.InputField.GetSelectable();
            _selectionLayerStack.Push(_settings.SelectionLayer);
            // The field is focused now and again when the slide-in finishes.
            _settings.InputField.ActivateInputField();
            // Subscribed on each call; both button handlers and Dispose unsubscribe it.
            _settings.InputField.OnInputFieldChanged += OnInputFieldChanged;
            AnimateIn();
            return _async;
        }

        /// <summary>
        /// Confirms the pending request. While the input field is active, empty or whitespace text
        /// is ignored, so Confirm does nothing until real text is typed.
        /// </summary>
        private void HandlePositiveButtonClicked()
        {
            if (_async != null)
            {
                if (!_settings.InputField.Active || !String.IsNullOrWhiteSpace(_settings.InputField.InputFieldValue))
                {
                    _selectionLayerStack.Pop(_settings.SelectionLayer);
                    _inputManager.Unregister(this);
                    _settings.InputField.OnInputFieldChanged -= OnInputFieldChanged;
                    // The request is copied and _async cleared at once, so a second click before
                    // completion finds nothing pending. The field value is read now, and Complete
                    // runs only after WaitForNextFrame(1) resolves.
                    Async<AsyncResponse> asyncCopied = _async;
                    _async = null;
                    String responseText = _settings.InputField.InputFieldValue;
                    _asyncTaskProcessor.WaitForNextFrame(1).Wait((() =>
                    {
                        asyncCopied.Complete(new AsyncResponse(true, responseText));
                    }));
                }
            }
        }

        /// <summary>
        /// Cancels the pending request with false and does nothing when none is pending. Tear-down
        /// matches the positive handler, and the field value is still passed along; it is empty for
        /// the two variants without input.
        /// </summary>
        private void HandleNegativeButtonClicked()
        {
            if (_async == null)
            {
                return;
            }
            
            _selectionLayerStack.Pop(_settings.SelectionLayer);
            _inputManager.Unregister(this);
            _settings.InputField.OnInputFieldChanged -= OnInputFieldChanged;
            Async<AsyncResponse> asyncCopied = _async;
            _async = null;
            String responseText = _settings.InputField.InputFieldValue;
            _asyncTaskProcessor.WaitForNextFrame(1).Wait((() =>
            {
                asyncCopied.Complete(new AsyncResponse(false, responseText));
            }));
        }

        /// <summary>
        /// Re-evaluated on every edit: a value of two spaces leaves the button disabled, while "a"
        /// enables it.
        /// </summary>
        private void OnInputFieldChanged(IUITextMeshInputField obj)
        {
            _settings.PositiveButton.Interactable = !String.IsNullOrWhiteSpace(_settings.InputField.InputFieldValue);
        }
        
        /// <summary>
        /// Ascending order by faction troop value, so after sorting the most valuable troop is
        /// last.
        /// </summary>
        private int CompareByCost(TroopReference troop1, TroopReference troop2)
        {
            return _factionLookup.GetTroopValue(troop1).CompareTo(_factionLookup.GetTroopValue(troop2));
        }
        
        private readonly Settings _settings;
        private readonly IAsyncTaskProcessor _asyncTaskProcessor;
        private readonly ISoundManager _soundManager;
        private readonly IInputManager _inputManager;
        private readonly IFactionLookup _factionLookup;
        private readonly ITroopLookup _troopLookup;
        private readonly IUISelectionLayerStack _selectionLayerStack;
        private readonly ILocalizationHandler _localizationHandler;
        /// <summary>
        /// The single pending request; null when none is pending or once a handler has taken it.
        /// </summary>
        private Async<AsyncResponse> _async;
        /// <summary>
        /// Per-call sound keys from the last show method; null or empty means the Settings default
        /// is used.
        /// </summary>
        private string _overrideOpenSoundKey;
        private string _overrideCloseSoundKey;
    }
}
