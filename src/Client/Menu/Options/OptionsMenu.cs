/*
 * Holds the installed content pages and a MenuFactoryController that draws the open page under
 * ContentParent. Open answers any pending request, sets the button texts and redraws. Each tab
 * click or switch-tab key closes the old page, redraws and opens the new one. OnOpened registers
 * input and pushes the selection layer; OnClosed and hiding remove them. Finish is the single
 * exit: it closes the page and completes the pending request.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using Zenject;

namespace SongsOfConquest.Client.Menu.Options
{
    /// <summary>
    /// The options menu: one tab per installed content page and the open page drawn below them.
    /// Open completes with how the menu was left: Close (or the ReturnResponse set before), or
    /// ExitToMenu / QuitApplication from their buttons.
    /// </summary>
    public class OptionsMenu : IOptionsMenu, IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UITransform ContainerTransform;
            public UITextMesh TitleText;
            public UITransform TabParent;
            public UITransform ContentParent;
            public UIButton CloseButton;
            public UIButton ExitToMenuButton;
            public UIButton QuitApplicationButton;
            public UISelectionLayer SelectionLayer;
        }

        private const string LocalizationPrefix = "Options";

        private readonly Settings _settings;
        private readonly List<IOptionsContent> _contents;
        private readonly IMenuFactoryCollection _factory;
        private readonly IInputManager _inputManager;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ISceneLoader _sceneLoader;
        private readonly IUISelectionLayerStack _selectionLayerStack;
        private readonly MenuFactoryController _controller;
        /// <summary>
        /// This is the answer Close gives. It is never reset, so a value set through ReturnResponse
        /// also holds for later openings.
        /// </summary>
        private OptionsResponse _returnResponse = OptionsResponse.Close;
        private Async<OptionsResponse> _async;
        /// <summary>
        /// This index persists across openings, so the menu reopens on the last tab shown.
        /// </summary>
        private int _currentContent;

        public OptionsMenu(Settings settings, List<IOptionsContent> contents, IMenuFactoryCollection factory, IClientSettings clientSettings,
            IInputManager inputManager, ILocalizationHandler localizationHandler, ISceneLoader sceneLoader, IUISelectionLayerStack selectionLayerStack)
        {
            _selectionLayerStack = selectionLayerStack;
            _settings = settings;
            _contents = contents;
            _factory = factory;
            _inputManager = inputManager;
            _localizationHandler = localizationHandler;
            _sceneLoader = sceneLoader;
            // The controller shares the factory and the prefix, so page contents and button texts
            // are built through it.
            _controller = new MenuFactoryController(factory, clientSettings, inputManager, settings.ContentParent, localizationHandler, LocalizationPrefix);
        }

        public bool ShowOnStart => false;

        public bool Active
        {
            get => _settings.ContainerTransform.Active;
            set
            {
                _settings.ContainerTransform.Active = value;
                // Hiding also drops this menu's input callbacks, so keys no longer reach a hidden
                // menu.
                if (!value)
                {
                    _inputManager.Unregister(this);
                }
            }
        }

        public OptionsResponse ReturnResponse
        {
            set => _returnResponse = value;
        }

        public void Initialize()
        {
            _settings.CloseButton.OnClicked += Close;
            _settings.ExitToMenuButton.OnClicked += HandleExitToMenuClicked;
            _settings.QuitApplicationButton.OnClicked += HandleQuitApplicationClicked;
            // Starting hidden also clears any input callbacks.
            Active = false;
        }

        public void Dispose()
        {
            _settings.CloseButton.OnClicked -= Close;
            _settings.ExitToMenuButton.OnClicked -= HandleExitToMenuClicked;
            _settings.QuitApplicationButton.OnClicked -= HandleQuitApplicationClicked;
            _inputManager.Unregister(this);
        }

        public Async<OptionsResponse> Open()
        {
            // A new request answers a still open one, so its caller pops it.
            Finish(_returnResponse);
            _async = new Async<OptionsResponse>();

            _settings.TitleText.Text = _localizationHandler.GetText(LocalizationPrefix + "/Title");
            _settings.CloseButton.Text = _controller.GetText("Close");
            _settings.ExitToMenuButton.Text = _controller.GetText("ExitToMenu");
            _settings.QuitApplicationButton.Text = _controller.GetText("QuitApplication");
            // Exit to menu is offered only outside the main menu scene.
            _settings.ExitToMenuButton.Active = _sceneLoader.Current != SceneType.MainMenu;

            Redraw();
            // The page hears it opened only after drawing, which pairs with the OnContentClosed
            // sent in Finish.
            CurrentContent?.OnContentOpened();
            return _async;
        }

        public void Refresh()
        {
            // Only rebuilds while a request is open; a closed menu is left alone.
            if (_async != null)
            {
                Redraw();
            }
        }

        public void Close()
        {
            Finish(_returnResponse);
        }

        public void OnOpened()
        {
            _inputManager.AddInputCallback(InputLevel.O_OptionsMenu, InputActions.UI.ExitMenu, Close);
            _inputManager.AddInputCallback(InputLevel.O_OptionsMenu, new ClickAxisCallback(InputActions.UI.SwitchTab, HandleSwitchTab));
            // With a gamepad, Cancel (Button East) closes the menu too, as the codex does.
            if (_inputManager.CurrentInputMode == InputMode.Controller)
            {
                _inputManager.AddInputCallback(InputLevel.O_OptionsMenu, InputActions.UI.Cancel, Close);
            }
            // The gamepad's focus starts on the close button, as the pause menu's does on Resume.
            if (!_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
            {
                _settings.SelectionLayer.DefaultSelectable = _settings.CloseButton.GetSelectable();
                _selectionLayerStack.Push(_settings.SelectionLayer);
            }
        }

        public void OnClosed()
        {
            _inputManager.Unregister(this);
            _selectionLayerStack.TryPop(_settings.SelectionLayer);
        }

        /// <summary>
        /// Null when the index is past the end, for example with no pages, so every ?. call on it
        /// then does nothing.
        /// </summary>
        private IOptionsContent CurrentContent => _currentContent < _contents.Count ? _contents[_currentContent] : null;

        private void ShowContent(int index)
        {
            // Choosing the tab already open does nothing; that tab is also drawn non-interactable.
            if (index == _currentContent)
            {
                return;
            }
            CurrentContent?.OnContentClosed();
            _currentContent = index;
            Redraw();
            CurrentContent?.OnContentOpened();
        }

        // Rebuilds the tabs and the open page from scratch, so texts follow the current language
        // and settings.
        private void Redraw()
        {
            // The factory, the tab children and the controller are cleared first, so no element of
            // the previous draw remains.
            _factory.Clear();
            _settings.TabParent.DestroyAllChildren();
            _controller.Clear();
            for (int i = 0; i < _contents.Count; i++)
            {
                // A per-iteration copy, so each tab's lambda captures its own index instead of the
                // loop's final value.
                int index = i;
                IUIButton tab = _factory.CreateCleanButton(_settings.TabParent, _controller.GetText(_contents[i].NameKey), () => ShowContent(index));
                tab.Interactable = i != _currentContent;
            }
            CurrentContent?.Draw(this, _controller);
        }

        // The switch-tab keys (the gamepad's shoulders, Q and E) open the tab before or after the open one, round the tabs.
        private void HandleSwitchTab(int direction)
        {
            // Adding the count keeps the left side non-negative. With 3 tabs, going back from tab
            // 0 gives (0 - 1 + 3) % 3 = 2, and going forward from tab 2 gives (2 + 1 + 3) % 3 = 0.
            ShowContent((_currentContent + direction + _contents.Count) % _contents.Count);
        }

        private void HandleExitToMenuClicked()
        {
            Finish(OptionsResponse.ExitToMenu);
        }

        private void HandleQuitApplicationClicked()
        {
            Finish(OptionsResponse.QuitApplication);
        }

        // The async is cleared before it completes, so a second click finds nothing pending.
        private void Finish(OptionsResponse response)
        {
            if (_async == null)
            {
                return;
            }
            // The page hears it closed before the caller's continuation runs.
            CurrentContent?.OnContentClosed();
            Async<OptionsResponse> pending = _async;
            _async = null;
            pending.Complete(response);
        }
    }
}
