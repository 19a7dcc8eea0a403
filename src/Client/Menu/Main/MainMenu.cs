/*
 * Connects the main menu's buttons to scene changes on whichever main menu manager is current, and
 * to the codex, options and quit of the main menu system. Initialize subscribes the handlers,
 * builds the "More" foldout and applies the theme. Dispose undoes the subscriptions. Dispose reads
 * the foldout that Initialize creates, so Initialize must run first.
 */
using System;
using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
    /// <summary>
    /// The main menu page: each button opens its page of the main menu or a menu of the menu system;
    /// the more button folds out the pages that the main menu starts besides (the battlegrounds).
    /// </summary>
    public class MainMenu : IInitializable, IDisposable
    {
        /// <summary>
        /// Every button must be assigned, because Initialize and Dispose use them all without null
        /// checks.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UIButton CampaignButton;
            public UIButton SkirmishButton;
            public UIButton HotseatButton;
            public UIButton MultiplayerButton;
            public UIButton CodexButton;
            public UIButton OptionsButton;
            public UIButton CreditsButton;
            public UIButton QuitButton;
            public UIButton MoreButton;
            public UIButton BattlegroundsButton;
        }

        private readonly Settings _settings;
        private readonly IMenuSystemManager _menuSystemManager;
        private readonly MainMenuManagerContainer _mainMenuManagerContainer;
        private readonly VerticalFoldout.Factory _foldoutFactory;
        private readonly MainMenuThemeManager _themeManager;
        /// <summary>
        /// Created in Initialize; Dispose unsubscribes its Toggle, so it must not be replaced
        /// between the two calls.
        /// </summary>
        private VerticalFoldout _moreFoldout;

        /// <summary>
        /// The theme manager is optional and may be null; it is only used through a
        /// null-conditional call.
        /// </summary>
        public MainMenu(Settings settings, IMenuSystemManager menuSystemManager, MainMenuManagerContainer mainMenuManagerContainer, VerticalFoldout.Factory foldoutFactory,
            [InjectOptional] MainMenuThemeManager themeManager)
        {
            _settings = settings;
            _menuSystemManager = menuSystemManager;
            _mainMenuManagerContainer = mainMenuManagerContainer;
            _foldoutFactory = foldoutFactory;
            _themeManager = themeManager;
        }

        public void Initialize()
        {
            _settings.CampaignButton.OnClicked += HandleCampaignClicked;
            _settings.SkirmishButton.OnClicked += HandleSkirmishClicked;
            _settings.HotseatButton.OnClicked += HandleHotseatClicked;
            _settings.MultiplayerButton.OnClicked += HandleMultiplayerClicked;
            _settings.CodexButton.OnClicked += HandleCodexClicked;
            _settings.OptionsButton.OnClicked += HandleOptionsClicked;
            _settings.CreditsButton.OnClicked += HandleCreditsClicked;
            _settings.QuitButton.OnClicked += HandleQuitClicked;

            // The foldout stands below the more button and holds its pages' buttons.
            _moreFoldout = _foldoutFactory.Create();
            _moreFoldout.Name = "More";
            _moreFoldout.Transform.Parent = _settings.MoreButton.Parent;
            // Reparenting the battlegrounds button puts it inside the foldout, so it is shown and
            // hidden with the foldout.
            _settings.BattlegroundsButton.Parent = _moreFoldout.Transform;
            // The more button opens and closes the foldout directly, with no handler of its own.
            _settings.MoreButton.OnClicked += _moreFoldout.Toggle;
            _settings.BattlegroundsButton.OnClicked += HandleBattlegroundsClicked;

            // The theme is applied once, after all wiring; this is skipped when no theme manager
            // is bound.
            _themeManager?.SetupCurrentTheme();
        }

        public void Dispose()
        {
            _settings.CampaignButton.OnClicked -= HandleCampaignClicked;
            _settings.SkirmishButton.OnClicked -= HandleSkirmishClicked;
            _settings.HotseatButton.OnClicked -= HandleHotseatClicked;
            _settings.MultiplayerButton.OnClicked -= HandleMultiplayerClicked;
            _settings.CodexButton.OnClicked -= HandleCodexClicked;
            _settings.OptionsButton.OnClicked -= HandleOptionsClicked;
            _settings.CreditsButton.OnClicked -= HandleCreditsClicked;
            _settings.QuitButton.OnClicked -= HandleQuitClicked;
            _settings.MoreButton.OnClicked -= _moreFoldout.Toggle;
            _settings.BattlegroundsButton.OnClicked -= HandleBattlegroundsClicked;
        }

        /// <summary>
        /// CurrentManager may be null, and then the click does nothing. Scene buttons go through
        /// the manager, while codex, options and quit go to the Main menu system, which can also be
        /// null.
        /// </summary>
        private void HandleCampaignClicked() => _mainMenuManagerContainer.CurrentManager?.ChangeScene(MainMenuSceneType.Campaign);
        private void HandleSkirmishClicked() => _mainMenuManagerContainer.CurrentManager?.StartSkirmish();
        private void HandleHotseatClicked() => _mainMenuManagerContainer.CurrentManager?.StartHotseat();
        private void HandleMultiplayerClicked() => _mainMenuManagerContainer.CurrentManager?.ChangeScene(MainMenuSceneType.ServerBrowser);
        private void HandleBattlegroundsClicked() => _mainMenuManagerContainer.CurrentManager?.ChangeScene(MainMenuSceneType.BattleOnlyQuickPlay);
        private void HandleCreditsClicked() => _mainMenuManagerContainer.CurrentManager?.ChangeScene(MainMenuSceneType.Credits);
        private void HandleCodexClicked() => _menuSystemManager.Main?.ShowCodex();
        private void HandleOptionsClicked() => _menuSystemManager.Main?.ShowOptions();
        private void HandleQuitClicked() => _menuSystemManager.Main?.QuitApplication();
    }
}
