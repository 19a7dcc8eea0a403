/*
 * Drives a loading screen from a scene loader's events and state. Initialize subscribes to the
 * loader's operation and state events and applies a default layout. Each frame, Tick checks the
 * loader state to move the progress bar, show a fallback message, or start the closing fade.
 * Progress payloads from the current async operation can switch the layout through the manifest
 * and fill the text fields. At the finishing step, the menu polls input and fades out once input,
 * a missing input requirement or an expired countdown allows it; then it calls FinalizeLoading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Zenject calls Initialize once, Tick every frame and Dispose on teardown, through these
    /// interfaces.
    /// </summary>
    public class LoadingScreenMenu : IInitializable, ITickable, IDisposable
    {
        /// <summary>
        /// Countdown length used only when the loader options set UseAutoCloseTimer; otherwise the
        /// countdown starts at float.MaxValue and never runs out.
        /// </summary>
        private const float TimeToAutoCloseIfUsingTurnTimersInSeconds = 20f;

        /// <summary>
        /// Scene references assigned through serialization; the optional decoration objects are
        /// null-checked before use in SetLoadingScreenDefinition.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UITransform MenuTransform;
            public UITextMesh LoadingText;
            public UITextMesh TipText;
            public LoadingBarVisuals MainLoadingBar;

            public UITextMesh GameTypeText;
            public UITextMesh TitleText;

            public UIImage BackgroundImage;

            public CanvasGroup CanvasGroup;

            public GameObject TopDecoration;
            public GameObject TopInformation;
            public GameObject BottomDecoration;
            public GameObject LoadingbarContainer;
            public GameObject TipContainer;
            public GameObject Spinningloader;
        }

        /// <summary>
        /// Set while the 0.5 s closing fade runs, so Tick does not start another fade on each
        /// following frame; cleared in the fade's completion callback.
        /// </summary>
        private bool _isFinalizing = false;

        private Settings _settings;
        private ISceneLoader _sceneLoader;
        private ILocalizationHandler _localizationHandler;
        private LoadingScreenManifest _manifest;
        /// <summary>
        /// Starts at float.MaxValue so subtracting frame times cannot bring it below zero before
        /// the finishing step sets a real value.
        /// </summary>
        private float _autoCloseCountdown = float.MaxValue;
        
        /// <summary>
        /// Operation whose OnProgress is subscribed; while it is non-null, Tick's default branch
        /// leaves the loading text to the payloads.
        /// </summary>
        private IAsyncOperation _currentOperation;
        private IInputManager _inputManager;

        [Inject]
        public LoadingScreenMenu(Settings settings, ISceneLoader sceneLoader, ILocalizationHandler localizationHandler, LoadingScreenManifest manifest, IInputManager inputManager)
        {
            // Only settings is null-checked; the other dependencies are used directly later.
            _settings = settings ?? throw new ArgumentNullException("settings");
            _sceneLoader = sceneLoader;
            _localizationHandler = localizationHandler;
            _manifest = manifest;
            _inputManager = inputManager;
        }

        /// <summary>
        /// Shows or hides the whole menu by forwarding to the root UI transform.
        /// </summary>
        public bool Active
        {
            get
            {
                return _settings.MenuTransform.Active;
            }
            set
            {
                _settings.MenuTransform.Active = value;
            }
        }

        public void Initialize()
        {
            _sceneLoader.OnOperationStarted += HandleOperationStarted;
            _sceneLoader.OnOperationStopped += HandleOperationStopped;
            _sceneLoader.OnSceneLoaderStateChanged += HandleSceneLoaderStateChanged;
            // Starts from the detailed in-game layout for the Generation faction and clears all
            // four text fields before any load begins.
            SetLoadingScreenDefinition(LoadingScreenTypes.DefaultDetailedInGame, FactionTypes.Generation, true, true);

            Active = true;
        }

        public void Tick()
        {
            switch (_sceneLoader.State)
            {
                case SceneLoaderState.InProgress:
                    _settings.MainLoadingBar.UpdateProgress(_sceneLoader.CurrentSceneLoadProgress, null);
                    break;

                case SceneLoaderState.NeedFinishingStep:
                    // Unscaled time keeps the countdown running even when the game's time scale is
                    // zero.
                    _autoCloseCountdown -= Time.unscaledDeltaTime;
                    // && binds tighter than ||, so the menu waits only if no fade is running, no
                    // input is held, input is required and time remains. Example: required input,
                    // nothing held, countdown 12 → wait; countdown -0.01 → close. If input is not
                    // required, it closes on the first frame of this state.
                    if (_isFinalizing || !_inputManager.IsAnyInputHeld(this) && _sceneLoader.CurrentSceneLoaderOptions.RequireInputToContinue && _autoCloseCountdown >= 0)
                    {
                        break;
                    }

                    // Set before the tween starts so the very next Tick breaks out early.
                    _isFinalizing = true;
                    // FinalizeLoading runs only after the fade to alpha 0 completes;
                    // SetLoadingScreenDefinition restores alpha to 1 for the next load.
                    _settings.CanvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
                    {
                        _isFinalizing = false;
                        _sceneLoader.FinalizeLoading();
                    });

                    break;

                default:
                    // Covers every state except InProgress and NeedFinishingStep; the loader's
                    // first message shows only when no operation supplies text.
                    if (_currentOperation == null)
                    {
                        string[] messages = _sceneLoader.GetSceneLoadingMessages();
                        if (messages != null && messages.Length > 0)
                        {
                            _settings.LoadingText.Text = messages[0];
                        }
                    }

                    break;
            }
        }

        public void Dispose()
        {
            _sceneLoader.OnOperationStarted -= HandleOperationStarted;
            _sceneLoader.OnOperationStopped -= HandleOperationStopped;
            _sceneLoader.OnSceneLoaderStateChanged -= HandleSceneLoaderStateChanged;

            // Detaches any operation that is still subscribed, so its progress events no longer
            // reach this menu.
            HandleOperationStopped(_currentOperation);
            _inputManager.Unregister(this);
        }

        private void HandleSceneLoaderStateChanged()
        {
            switch (_sceneLoader.State)
            {
                case SceneLoaderState.InProgress:
                    // Runs once per state transition, unlike Tick, which runs every frame.
                    _settings.LoadingText.Text = _localizationHandler.GetText("Common/LoadingMenu/LoadingScene");
                    break;

                case SceneLoaderState.NeedFinishingStep:
                    // Registration lets Tick query IsAnyInputHeld for this menu; Dispose
                    // unregisters it.
                    _inputManager.RegisterAsButtonPoller(this, InputLevel.CharacterMenus);
                    _autoCloseCountdown = _sceneLoader.CurrentSceneLoaderOptions.UseAutoCloseTimer ? TimeToAutoCloseIfUsingTurnTimersInSeconds : float.MaxValue;
                    _settings.LoadingText.Text = string.Empty;
                    // The gamepad wording is used only in gamepad mode; every other input mode
                    // gets the key wording.
                    string pressAnyButtonString = _inputManager.CurrentInputMode == InputMode.Gamepad ? "Common/LoadingMenu/PressAnyButtonToContinue.Gamepad" : "Common/LoadingMenu/PressAnyKeyToContinue";
                    // Fills the bar completely and shows the press-to-continue prompt only when
                    // the options require input.
                    _settings.MainLoadingBar.UpdateProgress(1, _sceneLoader.CurrentSceneLoaderOptions.RequireInputToContinue ? _localizationHandler.GetText(pressAnyButtonString) : null);
                    _settings.MainLoadingBar.SetDoneState(true);
                    break;
            }
        }

        private void HandleOperationStarted(IAsyncOperation operation)
        {
            // A null operation simply clears the field without subscribing.
            _currentOperation = operation;
            if (_currentOperation != null)
            {
                _currentOperation.OnProgress += HandleAsyncOperationProgress;
            }
        }

        private void HandleOperationStopped(IAsyncOperation operation)
        {
            if (_currentOperation != null)
            {
                // The field is cleared before unsubscribing, so the stored operation is detached
                // exactly once.
                IAsyncOperation op = _currentOperation;
                _currentOperation = null;
                op.OnProgress -= HandleAsyncOperationProgress;
            }
        }

        private void HandleAsyncOperationProgress(OnProgressPayload payload)
        {
            // A zero LoadingScreenId keeps the current layout; a positive one switches layout
            // while keeping the existing text, because clearText stays false.
            if (payload.LoadingScreenId > 0)
            {
                SetLoadingScreenDefinition((LoadingScreenTypes)payload.LoadingScreenId, payload.Faction, true);
            }


            // Empty text fields in the payload leave the previously shown text in place.
            _settings.MainLoadingBar.UpdateProgress(payload.ProgressPercent, null);
            if (!string.IsNullOrEmpty(payload.LoadingText))
            {
                _settings.LoadingText.Text = payload.LoadingText;
            }
            if (!string.IsNullOrEmpty(payload.TitleText))
            {
                _settings.TitleText.Text = payload.TitleText;
            }
            if (!string.IsNullOrEmpty(payload.GameTypeText))
            {
                _settings.GameTypeText.Text = payload.GameTypeText;
            }
        }

        private void SetLoadingScreenDefinition(LoadingScreenTypes type, FactionTypes faction, bool fade, bool clearText = false)
        {
            if (clearText)
            {
                _settings.LoadingText.Text = string.Empty;
                _settings.TipText.Text = string.Empty;
                _settings.GameTypeText.Text = string.Empty;
                _settings.TitleText.Text = string.Empty;
            }
            // The bar resets to 0 whenever a layout is applied; a payload that switches layout
            // then sets its own progress right after.
            _settings.MainLoadingBar.UpdateProgress(0, null);

            // Definitions are looked up by the enum's numeric value; if none is found, the images
            // and containers keep their current state.
            LoadingScreenDefinition def = _manifest.Get((ushort)type);
            if (def != null)
            {
                Sprite image = def.GetBackgroundImage(faction);
                {
                    // The background is hidden when the faction has no image for this definition.
                    _settings.BackgroundImage.Active = (image != null);
                    _settings.BackgroundImage.Sprite = image;
                    _settings.BackgroundImage.SpriteColor = def.Color;

                    // Restores full opacity after an earlier closing fade left the group at alpha
                    // 0.
                    _settings.CanvasGroup.alpha = 1;
                }

                // Unity's object truth test skips containers that are unassigned or destroyed.
                if (_settings.Spinningloader)
                    _settings.Spinningloader.SetActive(def.ShowLoadingSpinner);
                if (_settings.LoadingbarContainer)
                    _settings.LoadingbarContainer.SetActive(def.ShowLoadingBar);

                if (_settings.BottomDecoration)
                    _settings.BottomDecoration.SetActive(def.ShowBottomDecoration);
                if (_settings.TopDecoration)
                    _settings.TopDecoration.SetActive(def.ShowTopDecoration);

                if (_settings.TopInformation)
                    _settings.TopInformation.SetActive(def.ShowTopInfo);

                if (_settings.TipContainer)
                    _settings.TipContainer.SetActive(def.ShowTips);

                // A new tip is picked each time a layout with tips is applied.
                if (def.ShowTips)
                {
                    SetupTip();
                }
            }
        }

        private void SetupTip()
        {
            // The pooled list goes back to the pool when the using block ends, including on the
            // early return.
            using (PooledObject<List<string>> _ = ListPool<string>.Get(out var disallowedStrings))
            {
                // Other input modes add no filter, so tips for both keyboard and gamepad stay
                // eligible.
                switch (_inputManager.CurrentInputMode)
                {
                    case InputMode.Gamepad:
                        disallowedStrings.Add(".Keyboard");
                        break;

                    case InputMode.Keyboard:
                        disallowedStrings.Add(".Gamepad");
                        break;
                }

                // Tips are localization keys with the tip prefix, filtered by substring. Example:
                // in gamepad mode, "Common/LoadingMenu/Tip/A.Keyboard" is dropped and
                // "Common/LoadingMenu/Tip/A" is kept.
                string[] lines = _localizationHandler.GetAllKeys(true)
                                                     .Where(k =>
                                                     {
                                                         if (!k.StartsWith("Common/LoadingMenu/Tip/"))
                                                         {
                                                             return false;
                                                         }

                                                         foreach (var disallowedString in disallowedStrings)
                                                         {
                                                             if (k.Contains(disallowedString))
                                                             {
                                                                 return false;
                                                             }
                                                         }

                                                         return true;
                                                     }).ToArray();

                // With no eligible tip, the container is hidden rather than left showing stale
                // text.
                if (lines.Length <= 0)
                {
                    _settings.TipContainer.SetActive(false);
                    return;
                }

                // Seeds Unity's shared random generator from real time since startup before the
                // pick.
                UnityEngine.Random.InitState((int)Time.realtimeSinceStartup * 1000);

                _settings.TipContainer.SetActive(true);
                // Range with integer bounds excludes the maximum, so the index falls within 0 to
                // Length - 1.
                _settings.TipText.Text = _localizationHandler.GetText(lines[UnityEngine.Random.Range(0, lines.Length)]);
            }
        }
    }
}
