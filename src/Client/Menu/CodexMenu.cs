/*
 * Runs a codex window that shows one tab per resolved ICodexProvider, with each provider's
 * categories and content entries. Initialize creates the pools for tabs and category sections,
 * collects the providers and starts the window hidden, so it must run before Show. Show registers
 * input, pushes the selection layer, animates the window in and loads the first provider; it
 * returns an Async that Hide completes. Tab clicks, the SwitchTab axis and the end of the fade-in
 * all go through SetActiveTab, which calls SetProvider to respawn the sections and draw the first
 * entry, then moves the marker and resets the scroll views. _currentCodexProvider and _showAsync
 * hold the state that these paths share.
 */
using System;
using System.Linq;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Networking.Packets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class CodexMenu : ICodexMenu, IInitializable, IDisposable
    {
        /// <summary>
        /// Scene references filled in through the installer's serialized field; the two
        /// CanvasGroups carry the alpha that the fade tweens animate.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UITransform WindowTransform;
            public CanvasGroup WindowTransformCanvasGroup;
            public UIButton UIBlocker;
            public UIButton CloseButton;
            public UIImage ActiveTabMarker;
            public CanvasGroup ActiveTabMarkerCanvasGroup;

            public UISelectionLayer SelectionLayer;

            public AutoScrollToSelected AutoScroller;

            public UITextMesh MainTitle;

            public CodexCategoryTabButton CategoryTabPrefab;
            public Transform CategoryTabParent;

            public CodexCategorySection CategorySectionPrefab;
            public Transform CategorySectionParent;
            public ScrollRect CategorySectionScrollRect;

            public Transform ContentParent;
            public ScrollRect ContentParentScrollRect;

            /// <summary>
            /// Activated only while the provider whose NameKey is the tutorial category is
            /// selected.
            /// </summary>
            public GameObject TutorialSettings;
        }

        private Settings _settings;
        private DiContainer _container;

        /// <summary>
        /// Field-injected after the constructor runs, and used only for the tab-switch click sound.
        /// </summary>
        [Inject] private ISoundManager _soundManager;
        
        private readonly IInputManager _inputManager;
        private readonly IUISelectionLayerStack _selectionLayerStack;
        private readonly IClientSettings _clientSettings;
        private readonly ILocalizationHandler _localizationHandler;

        private SimpleGameObjectPool<CodexCategorySection> _categorySectionPool;
        private SimpleGameObjectPool<CodexCategoryTabButton> _categoryTabPool;

        /// <summary>
        /// Filled in Initialize; the tab buttons are spawned in this array's order, and a tab index
        /// is used as an index into both this array and the tab pool.
        /// </summary>
        private ICodexProvider[] _allCodexProviders;

        private ICodexProvider _currentCodexProvider;

        /// <summary>
        /// Non-null exactly while the window is open, so it also marks the open state for Show and
        /// Hide.
        /// </summary>
        private Async _showAsync;

        public CodexMenu(Settings settings, DiContainer container, IInputManager inputManager,
            ILocalizationHandler localizationHandler, IUISelectionLayerStack selectionLayerStack,
            IClientSettings clientSettings)
        {
            _settings = settings;
            _container = container;

            _inputManager = inputManager;
            _localizationHandler = localizationHandler;
            _selectionLayerStack = selectionLayerStack;
            _clientSettings = clientSettings;
        }

        public Async Show()
        {
            // A second Show while the window is open returns the same pending Async and does not
            // register the input callbacks again.
            if (_showAsync != null)
                return _showAsync;

            _showAsync = new Async();

            _settings.WindowTransform.Active = true;
            _settings.UIBlocker.Active = true;

            _inputManager.AddInputCallback(InputLevel.STACKABLE_MENU, InputActions.UI.ExitMenu, Hide);
            _inputManager.AddInputCallback(InputLevel.STACKABLE_MENU,
                new ClickAxisCallback(InputActions.UI.SwitchTab, HandleTabSwitched));
            // Cancel closes the menu only if the controller was the input mode when Show ran; a
            // later switch of input mode does not add or remove it.
            if (_inputManager.CurrentInputMode == InputMode.Controller)
            {
                _inputManager.AddInputCallback(InputLevel.STACKABLE_MENU, InputActions.UI.Cancel, Hide);
            }

            _selectionLayerStack.Push(_settings.SelectionLayer);

            AnimateIn();
            SpawnAllTabButtons();
            // Loads the first provider at once, so content is present during the fade; an empty
            // provider array throws here.
            SetProvider(_allCodexProviders[0]);

            return _showAsync;
        }

        private void AnimateIn()
        {
            // The tab marker stays invisible until the fade completes and SetActiveTab has placed
            // it.
            _settings.ActiveTabMarkerCanvasGroup.alpha = 0;
            _settings.WindowTransformCanvasGroup.alpha = 0;

            _settings.WindowTransformCanvasGroup.DOFade(1, 0.2f);
            
            // Moves the window down by 15% of screen height before the slide tween, e.g. 162 px on
            // a 1080 px screen; it then slides to Y -40 when UISize is at least STEAM_DECK,
            // otherwise to 0.
            _settings.WindowTransform.AnchoredPosition += Vector2.down * (Screen.height * .15f);
            _settings.WindowTransform.GetComponent<RectTransform>()
                .DOAnchorPosY(_clientSettings.UISize >= UISize.STEAM_DECK ? -40 : 0, 0.2f)
                .SetEase(Ease.OutCubic);

            // A second fade on the same group, used for its completion: SetActiveTab(0) reloads
            // provider 0, positions the marker on the first tab and resets the scroll views, and
            // only then does the marker fade in.
            _settings.WindowTransformCanvasGroup.DOFade(1, 0.2f).OnComplete(() =>
            {
                SetActiveTab(0);

                _settings.ActiveTabMarkerCanvasGroup.DOFade(1, 0.4f);
            });
        }

        /// <summary>
        /// Can be called when the window is already hidden, as Initialize does; the Async part only
        /// runs after a Show.
        /// </summary>
        public void Hide()
        {
            _currentCodexProvider?.Clear();

            _settings.WindowTransform.Active = false;
            _settings.UIBlocker.Active = false;

            // The layer is popped only if present, because Hide also runs from Initialize before
            // anything has been pushed.
            if (_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
            {
                _selectionLayerStack.Pop(_settings.SelectionLayer);
            }

            if (_showAsync != null)
            {
                // Reached only after a Show, so the callbacks it registered are removed only when
                // there are some.
                _inputManager.Unregister(this);
                
                // The field is cleared before Complete, so a continuation that calls Show again
                // gets a fresh Async instead of the one being completed.
                var tempAsync = _showAsync;
                _showAsync = null;
                tempAsync.Complete();
            }
        }

        /// <summary>
        /// Called once by Zenject; it ends with Hide so the window starts closed.
        /// </summary>
        public void Initialize()
        {
            _categorySectionPool =
                new SimpleGameObjectPool<CodexCategorySection>(_settings.CategorySectionPrefab,
                    _settings.CategorySectionParent, _container);
            // The despawn handlers remove the OnClicked subscriptions, so a pooled entry that is
            // spawned again is not subscribed twice.
            _categorySectionPool.OnDespawned += HandleCategorySectionDespawned;

            _categoryTabPool = new SimpleGameObjectPool<CodexCategoryTabButton>(_settings.CategoryTabPrefab,
                _settings.CategoryTabParent, _container);
            _categoryTabPool.OnDespawned += HandleCategoryTabButtonDespawned;

            // Tab order and the tab indices used by SetActiveTab and HandleTabSwitched follow the
            // order of this array.
            _allCodexProviders = _container.ResolveAll<ICodexProvider>().ToArray();

            _settings.CloseButton.OnClicked += Hide;

            _inputManager.OnControlsChanged += HandleControlsChanged;

            Hide();
        }

        /// <summary>
        /// Despawns everything before unsubscribing OnDespawned, so the handlers still detach each
        /// live entry's OnClicked.
        /// </summary>
        public void Dispose()
        {
            _inputManager.OnControlsChanged -= HandleControlsChanged;

            _settings.CloseButton.OnClicked -= Hide;
            _settings.UIBlocker.OnClicked -= Hide;

            if (_categorySectionPool != null)
            {
                _categorySectionPool.DespawnAll();
                _categorySectionPool.OnDespawned -= HandleCategorySectionDespawned;
                _categorySectionPool = null;
            }

            if (_categoryTabPool != null)
            {
                _categoryTabPool.DespawnAll();
                _categoryTabPool.OnDespawned -= HandleCategoryTabButtonDespawned;
                _categoryTabPool = null;
            }
        }

        private void SpawnAllTabButtons()
        {
            // Clears the tabs from the previous Show, so reopening the menu yields one tab per
            // provider instead of duplicates.
            _categoryTabPool.DespawnAll();

            foreach (var codexProvider in _allCodexProviders)
            {
                var entry = _categoryTabPool.Spawn();
                entry.OnClicked += HandleTabButtonClicked;
                entry.SetCodexProvider(codexProvider);
            }
        }

        /// <summary>
        /// Clears the previous provider's drawn content, respawns one section per category, sets
        /// the title and draws the first entry of the first category.
        /// </summary>
        private void SetProvider(ICodexProvider provider)
        {
            _currentCodexProvider?.Clear();
            _currentCodexProvider = provider;

            // Despawning runs HandleCategorySectionDespawned, which removes the old sections'
            // click subscriptions before the new ones are added.
            _categorySectionPool.DespawnAll();

            var codexDefinitions = provider.GetCategoryDefinitions();

            CodexContentButton defaultContentButton = null;
            foreach (var definition in codexDefinitions)
            {
                var entry = _categorySectionPool.Spawn();

                entry.SetCategory(definition);
                entry.OnClicked += HandleContentButtonClicked;

                // The default is the first button of the first spawned section; Buttons[0]
                // requires every first section to have at least one button.
                if (defaultContentButton == null)
                {
                    defaultContentButton = entry.Buttons[0];
                }
            }

            _settings.MainTitle.Text = _localizationHandler.GetText(provider.NameKey);

            // Content is drawn only when the first category has entries; with no categories, or an
            // empty first one, only the title changes and nothing is drawn.
            if (codexDefinitions.Count > 0 && codexDefinitions[0].ContentDefinitions.Count > 0)
            {
                HandleContentButtonClicked(defaultContentButton, codexDefinitions[0].ContentDefinitions[0]);
            }
        }

        private void SetActiveTabPos(float xPos)
        {
            // Kills any running marker tween so that fast tab switches do not leave two moves
            // competing.
            _settings.ActiveTabMarker.DOKill();

            _settings.ActiveTabMarker.transform
                .DOMoveX(xPos, 0.2f)
                .SetEase(Ease.OutCirc);
        }

        #region EventHandlers

        private void HandleControlsChanged()
        {
            // The close button is visible only for keyboard and mouse; controller users close with
            // ExitMenu or Cancel.
            _settings.CloseButton.Active = _inputManager.CurrentInputMode == InputMode.KeyboardMouse;
        }

        #endregion

        #region CodexCategorySection Callbacks

        private void HandleCategorySectionDespawned(CodexCategorySection section)
        {
            section.OnClicked -= HandleContentButtonClicked;
        }

        #endregion
        
        #region CodexSubentry callbacks

        private void HandleContentButtonClicked(CodexContentButton button, CodexCategoryContentDefinition definition)
        {
            // Unity's EventSystem refuses a new selection while one is in progress, so selection
            // is skipped when this click itself comes from a selection change.
            if (!EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(button.gameObject);
            }
            
            // The previous entry is cleared first, so the content area holds only one drawn entry.
            _currentCodexProvider.Clear();

            _currentCodexProvider.DrawContent(_settings.ContentParent, definition);
            // Resets the content to its top by setting local Y to 0 and keeping X.
            _settings.ContentParent.localPosition =
                new Vector2(_settings.ContentParent.localPosition.x, 0);
        }

        #endregion

        #region CodexTabButton Callbacks

        /// <summary>
        /// Steps through the tabs without wrapping: from index 2 a direction of -1 gives 1, while
        /// from index 0 it gives -1, which is ignored.
        /// </summary>
        private void HandleTabSwitched(int direction)
        {
            if (_currentCodexProvider == null)
                return;
            
            // The click sound plays before the bounds check, so it still plays at either end of
            // the tab row.
            if (direction != 0)
            {
                _soundManager.PostEvent("Common_DefaultClick");
            }
            
            var currentIndex = Array.IndexOf(_allCodexProviders, _currentCodexProvider);
            currentIndex += direction;

            if (currentIndex < 0 || currentIndex >= _allCodexProviders.Length)
                return;
            
            SetActiveTab(currentIndex);
        }
        
        private void HandleTabButtonClicked(ICodexProvider provider)
        {
            // The provider comes from the tab's SetCodexProvider, so IndexOf finds it in the array
            // that the tabs were spawned from.
            SetActiveTab(Array.IndexOf(_allCodexProviders, provider));
        }

        private void SetActiveTab(int index)
        {
            var selectedProvider = _allCodexProviders[index];
            // This relies on the tabs having been spawned in provider order by SpawnAllTabButtons.
            var selectedTabButton = _categoryTabPool.ActiveEntries[index];
                    
            SetProvider(selectedProvider);
            SetActiveTabPos(selectedTabButton.transform.position.x);
                    
            _settings.TutorialSettings.SetActive(selectedProvider.NameKey == "Tutorial/CodexCategory/Tutorials");
                    
            // The auto-scroller is refreshed only for controller input and only while its
            // component is active and enabled.
            if (_inputManager.CurrentInputMode == InputMode.Controller &&
                _settings.AutoScroller.isActiveAndEnabled)
            {
                _settings.AutoScroller.Refresh();
            }
                    
            // Both scroll rects are optional; a normalized position of 1 scrolls each one to the
            // top.
            if (_settings.CategorySectionScrollRect != null)
            {
                _settings.CategorySectionScrollRect.verticalNormalizedPosition = 1;
            }
            if (_settings.ContentParentScrollRect != null)
            {
                _settings.ContentParentScrollRect.verticalNormalizedPosition = 1;
            }
        }

        private void HandleCategoryTabButtonDespawned(CodexCategoryTabButton tabButton)
        {
            tabButton.OnClicked -= HandleTabButtonClicked;
        }

        #endregion
    }
}
