/*
 * Drives the pause menu's buttons and returns the player's choice as an Async<PauseResponse>.
 * Initialize subscribes every button once. Open then shows or hides buttons for the current scene,
 * game and input mode, relocalizes the texts, puts the panel on top and hands out a fresh pending
 * async, which the first click or close input completes through Complete. OnOpened registers the
 * close inputs and pushes the selection layer, while OnClosed, Dispose and setting Active to false
 * undo that through StopListening. The single _async field is the shared state, so at most one
 * request is pending at a time.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace _8_UILayer.ClientView.Menu.Paus
{
    /// <summary>
    /// The pause menu: one button per action, each shown only where it applies. Open returns an
    /// async that completes with the first action picked; Hide, the exit shortcut and the pause
    /// toggle answer Close.
    /// </summary>
    public class PauseMenu : IPauseMenu, IInitializable, IDisposable
    {
        /// <summary>
        /// Scene references filled in the inspector. Initialize and Open use every button without a
        /// null check, so each field must be assigned.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UITransform ContainerTransform;
            public CanvasGroup CanvasGroup;
            public UITextMesh TitleText;
            public UIButton ResumeButton;
            public UIButton OptionsButton;
            public UIButton SaveGameButton;
            public UIButton LoadGameButton;
            public UIButton TutorialsButton;
            public UIButton GamepadControlsButton;
            public UIButton RestartButton;
            public UIButton QuitToMainMenuButton;
            public UIButton QuitToMapEditorButton;
            public UIButton QuitApplicationButton;
            public UISelectionLayer SelectionLayer;
        }

        private const float FadeDuration = 0.2f;

        private readonly Settings _settings;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly IInputManager _inputManager;
        private readonly IUISelectionLayerStack _selectionLayerStack;
        /// <summary>
        /// Each entry keeps the delegate it subscribed, because Dispose must remove that same
        /// instance. It also keeps the text key that Open relocalizes on every call.
        /// </summary>
        private readonly List<(UIButton Button, string TextKey, Action Handler)> _entries = new();
        /// <summary>
        /// The request that a click or close input will answer; null while nothing is pending.
        /// </summary>
        private Async<PauseResponse> _async;

        public PauseMenu(Settings settings, ILocalizationHandler localizationHandler, IInputManager inputManager, IUISelectionLayerStack selectionLayerStack)
        {
            _settings = settings;
            _localizationHandler = localizationHandler;
            _inputManager = inputManager;
            _selectionLayerStack = selectionLayerStack;
        }

        public bool ShowOnStart => false;

        /// <summary>
        /// Turning the menu off also drops its input callbacks and selection layer. Turning it on
        /// registers nothing, which is left to OnOpened.
        /// </summary>
        public bool Active
        {
            get => _settings.ContainerTransform.Active;
            set
            {
                _settings.ContainerTransform.Active = value;
                if (!value)
                {
                    StopListening();
                }
            }
        }

        public void Initialize()
        {
            AddEntry(_settings.ResumeButton, PauseResponseAction.Close, "Pause/Resume");
            AddEntry(_settings.OptionsButton, PauseResponseAction.OpenOptions, "Pause/Options");
            AddEntry(_settings.SaveGameButton, PauseResponseAction.OpenSaveGameMenu, "Pause/SaveGame");
            AddEntry(_settings.LoadGameButton, PauseResponseAction.OpenLoadGameMenu, "Pause/LoadGame");
            AddEntry(_settings.TutorialsButton, PauseResponseAction.OpenTutorials, "Pause/Tutorials");
            AddEntry(_settings.GamepadControlsButton, PauseResponseAction.OpenGamepadControls, "Pause/GamepadControls");
            AddEntry(_settings.RestartButton, PauseResponseAction.Restart, "Pause/Restart");
            AddEntry(_settings.QuitToMainMenuButton, PauseResponseAction.QuitToMainMenu, "Pause/MainMenu");
            AddEntry(_settings.QuitToMapEditorButton, PauseResponseAction.QuitToMapEditor, "Pause/MapEditor");
            AddEntry(_settings.QuitApplicationButton, PauseResponseAction.QuitApplication, "Pause/QuitGame");
            Active = false;
        }

        public void Dispose()
        {
            foreach (var entry in _entries)
            {
                entry.Button.OnClicked -= entry.Handler;
            }
            _entries.Clear();
            StopListening();
        }

        public Async<PauseResponse> Open(SceneType sceneType, IGame game = null, bool animate = false)
        {
            // A new request answers a still open one with Close, so its caller pops it.
            Complete(PauseResponseAction.Close, null);
            _async = new Async<PauseResponse>();

            bool inAdventure = sceneType == SceneType.Adventure;
            bool startedFromEditor = game != null && game.properties.GetStartedFromEditor();
            bool gamepad = _inputManager.CurrentInputMode == InputMode.GamePad;
            // Example: in an Adventure scene launched from the map editor with mouse input, Save,
            // Load and QuitToMapEditor show, while QuitToMainMenu and GamepadControls hide.
            // Resume, Options, Tutorials and QuitApplication are never changed here.
            _settings.SaveGameButton.Active = inAdventure;
            _settings.LoadGameButton.Active = inAdventure;
            // Restart replays the campaign mission that the running game plays.
            _settings.RestartButton.Active = inAdventure && game?.client?.Context?.GetInstance<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>()?.Level.StartInfo.Mode == SongsOfConquest.Common.Gamestate.AdventureGameMode.Campaign;
            _settings.GamepadControlsButton.Active = gamepad;
            _settings.QuitToMainMenuButton.Active = sceneType != SceneType.MainMenu && !startedFromEditor;
            _settings.QuitToMapEditorButton.Active = startedFromEditor;

            // Texts are looked up on each Open, not once, so a language change since the last
            // opening shows up.
            _settings.TitleText.Text = _localizationHandler.GetText("Pause/Title");
            foreach (var entry in _entries)
            {
                entry.Button.Text = _localizationHandler.GetText(entry.TextKey);
            }

            _settings.ContainerTransform.MakeLastSibling();
            // Stopping a running fade first keeps an earlier DOFade from overwriting the alpha set
            // below.
            _settings.CanvasGroup.DOKill();
            if (animate)
            {
                _settings.CanvasGroup.alpha = 0f;
                _settings.CanvasGroup.DOFade(1f, FadeDuration);
            }
            else
            {
                _settings.CanvasGroup.alpha = 1f;
            }
            return _async;
        }

        /// <summary>
        /// With a request pending, Hide only answers it with Close and leaves closing the panel to
        /// whoever receives that answer. Otherwise it deactivates the panel directly.
        /// </summary>
        public void Hide()
        {
            if (_async != null)
            {
                Complete(PauseResponseAction.Close, null);
            }
            else
            {
                Active = false;
            }
        }

        public void OnOpened()
        {
            _inputManager.AddInputCallback(InputLevel.Pause, InputActions.UI.ExitMenu, HandleCloseInput);
            _inputManager.AddInputCallback(InputLevel.Pause, InputActions.Common.TogglePauseMenu, HandleCloseInput);
            // The layer is pushed at most once even if OnOpened runs again. The Resume button
            // becomes its default selection, so gamepad focus starts there.
            if (!_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
            {
                _settings.SelectionLayer.DefaultSelectable = _settings.ResumeButton.GetSelectable();
                _selectionLayerStack.Push(_settings.SelectionLayer);
            }
        }

        public void OnClosed()
        {
            StopListening();
        }

        private void AddEntry(UIButton button, PauseResponseAction action, string textKey)
        {
            // The lambda captures this entry's action and button, so the response names the button
            // that was pressed.
            Action handler = () => Complete(action, button);
            button.OnClicked += handler;
            _entries.Add((button, textKey, handler));
        }

        private void HandleCloseInput()
        {
            Complete(PauseResponseAction.Close, null);
        }

        // The async is cleared before it completes, so a second click in the same frame finds
        // nothing pending.
        private void Complete(PauseResponseAction action, UIButton button)
        {
            if (_async == null)
            {
                return;
            }
            Async<PauseResponse> pending = _async;
            // Because the field is cleared first, a handler that calls Open from inside
            // pending.Complete keeps the new async it created.
            _async = null;
            pending.Complete(new PauseResponse(action, button));
        }

        private void StopListening()
        {
            _inputManager.Unregister(this);
            _selectionLayerStack.TryPop(_settings.SelectionLayer);
        }
    }
}
