/*
 * Drives the details panel for a selected campaign map. Initialize runs once: it hides the panel
 * and routes button clicks and confirm or gamepad input to the handlers. Show then fades the panel
 * in and fills it with the map's texts, portrait, frame, outro button, completion stats and
 * difficulty dropdown. For custom campaigns on platforms that filter profanity, Show also gates
 * the start button behind an async check. Difficulty is shared through _campaignState, which Show
 * syncs to the dropdown; starting a mission saves that state first and then loads the campaign
 * game scene with a LevelStartInfo built from it.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Fennelia.Utilities;
using ModestTree;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Cutscenes;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure.Lobby;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Mods;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Holds the selected map and its definition between Show and the click handlers, so every
    /// handler depends on Show having run first.
    /// </summary>
    public class CampaignMapSelectedInformationView : ICampaignMapSelectedInformationView, IInitializable, IDisposable
    {
        /// <summary>
        /// Injected as a field rather than through the constructor; Show reads it to find the
        /// stored stats of a previous run on this map.
        /// </summary>
        [Inject]
        private IPlayerStatsReader _playerStats;

        private ILocalizationHandler _localizationHandler;
        private CampaignMapSelectedInformationView.Settings _settings;
        private IMenuSystem _menuSystem;
        private ICampaignDefinition _campaignDefinition;
        private CampaignState _campaignState;
        private MapFormat _map;
        private ICampaignMapDefinition _mapDefinition;
        private ISceneLoader _sceneLoader;
        private IFactionLookup _factionLookup;
        private IWielderLookup _wielderLookup;
        private ICampaignStateHandler _stateHandler;
        private IInputManager _inputManager;
        private IClientSettings _clientSettings;

        private IProfanityCacheManager _profanityCacheManager;

        private IVisualFactionDefinition _visualFactionDefinition;
        /// <summary>
        /// Difficulties offered by the shown map, in dropdown order; a dropdown index is used
        /// directly as an index into this array, so it is rebuilt in Show before the dropdown
        /// options are set.
        /// </summary>
        private CampaignDifficulty[] _currentDifficulties;

        /// <summary>
        /// Raised with the difficulty picked in the dropdown; the handler here does not write the
        /// pick into _campaignState itself.
        /// </summary>
        public Action<CampaignDifficulty> OnDifficultyChanged { get; set; }

        [Inject]
        public CampaignMapSelectedInformationView(CampaignMapSelectedInformationView.Settings settings, ILocalizationHandler localizationHandler, IMenuSystem menuSystem, ICampaignDefinition campaignDefinition, CampaignState campaignState, ISceneLoader sceneLoader, IFactionLookup factionLookup, IWielderLookup wielderLookup, ICampaignStateHandler stateHandler, IInputManager inputManager, IClientSettings clientSettings, IProfanityCacheManager profanityCacheManager)
        {
            this._settings = settings;
            this._localizationHandler = localizationHandler;
            this._menuSystem = menuSystem;
            this._campaignDefinition = campaignDefinition;
            this._campaignState = campaignState;
            this._sceneLoader = sceneLoader;
            this._factionLookup = factionLookup;
            this._wielderLookup = wielderLookup;
            this._stateHandler = stateHandler;
            this._inputManager = inputManager;
            this._clientSettings = clientSettings;
            this._profanityCacheManager = profanityCacheManager;
        }

        /// <summary>
        /// The panel starts transparent and inactive until Show fades it in. Input callbacks are
        /// registered here, apart from the panel being shown, so each handler checks its own
        /// preconditions.
        /// </summary>
        public void Initialize()
        {
            this._settings.MainCanvasGroup.alpha = 0.0f;
            this._settings.StartGameButton.Text = this._localizationHandler.GetText("Campaign/MapSelect/InformationView/StartMissionButton");

            this._settings.MainTransform.Active = false;
            this._settings.StartGameButton.OnClicked += new Action(this.HandleStartGameClicked);
            this._settings.ReplayOutroButton.OnClicked += new Action(this.HandleReplayOutroClicked);
            
            this._inputManager.AddInputCallback(InputActions.UI.Confirm, new Action(this.HandleStartGameClicked));
            this._settings.StartGameButton.SetInputIcon(InputActions.UI.Confirm);
            
            this._inputManager.AddInputCallback(InputActions.Gamepad.UIExtraButton1, new Action(this.HandleReplayOutroClicked));
            this._settings.ReplayOutroButton.SetInputIcon(InputActions.Gamepad.UIExtraButton1);
            
            this._inputManager.AddInputCallback(InputActions.Gamepad.UIExtraButton2, new Action(this.HandleSelectDifficulty));
            this._settings.DifficultyDropdown.SetInputIcon(InputActions.Gamepad.UIExtraButton2);
        }

        /// <summary>
        /// Fresh Action instances still unsubscribe because delegates compare equal by target and
        /// method; the dropdown callback is cleared and the input manager drops this instance's
        /// callbacks.
        /// </summary>
        public void Dispose()
        {
            this._settings.StartGameButton.OnClicked -= new Action(this.HandleStartGameClicked);
            this._settings.ReplayOutroButton.OnClicked -= new Action(this.HandleReplayOutroClicked);
            this._settings.DifficultyDropdown.OnDropdownValueChanged = null;
            this._inputManager.Unregister(this);
        }

        public void Show(ICampaignMapDefinition mapDefinition, MapFormat map, string path)
        {
            // The fade runs over 0.4 seconds alongside the rest of the setup below rather than
            // before it.
            DOTweenModuleUI.DOFade(this._settings.MainCanvasGroup, 1f, 0.4f);

            this._visualFactionDefinition = this._factionLookup.GetFactionVisualDefinition((int)this._campaignDefinition.Faction);

            this._map = map;
            this._mapDefinition = mapDefinition;
            // The message carries the map's display name and path so the failed map can be
            // identified.
            if (this._map == null)
                throw new Exception("Unable to find the selected campaign map (" + mapDefinition.DisplayName + " -> " + path + ")");
            if (this._mapDefinition == null)
                throw new Exception("Unable to find the selected campaign map definition");

            this._settings.MainTransform.Active = true;

            this._settings.MissionCounterText.Text = this._localizationHandler.GetText("Campaign/MapSelect/InformationView/MissionCounter", mapDefinition.DisplayName);
            this._settings.MapNameText.Text = this._localizationHandler.GetText(this._map.Metadata.Name);
            this._settings.DescriptionText.Text = this._localizationHandler.GetText(this._map.Metadata.Description);

            this._settings.TeamColorController.SetFactionColor(this._campaignDefinition.Faction);
            this._settings.FactionUIController.SetFaction(this._campaignDefinition.Faction);

            // The custom portrait is tried first; only when it reports false is the wielder's
            // portrait used instead.
            this.TryLoadCustomPortrait()
                .Wait((success) =>
                {
                    if (success) return;

                    this.LoadPortraitFromWielder();
                });

            // The frame comes from the faction visuals fetched above and is chosen by the map's
            // frame level.
            this._settings.WielderFrameImage.Sprite = this._visualFactionDefinition.WielderFrames.GetCommanderFrame(this._mapDefinition.FrameLevel);
            this._settings.WielderFrameImage.SetNativeSize();

            // The replay button appears only when the map has an outro video and either the level
            // is completed or the unlock-all cheat is on; the null-conditional treats a missing
            // level state as not completed.
            bool showOutro = (this._campaignState.GetLevel(this._mapDefinition)?.IsCompleted == true || this._clientSettings.Cheats.UnlockAllCampaignMaps) && !String.IsNullOrEmpty(this._mapDefinition.OutroVideo);
            this._settings.ReplayOutroButton.Active = showOutro;

            CampaignLevelState campaignLevelState = this._campaignState.GetLevel(mapDefinition);
            // The container first follows the completed flag, and is hidden again below when no
            // stats exist for this map.
            this._settings.CompletedContainer.SetActive(campaignLevelState.IsCompleted);

            if (_playerStats.ReadonlyStats.CampaignsReadonly.TryGetCampaignMapStats(this._campaignState.Identifier, mapDefinition.Identifier, out var stats))
            {
                string difficulty = _localizationHandler.GetText($"Campaign/Difficulty/{stats.Difficulty}").Highlight();
                // The shown count is the stored value plus one, so stored 4 displays as 5.
                int rounds = stats.Rounds + 1;
                this._settings.CompletedText.Text = this._localizationHandler.GetText("Campaign/MapSelect/CompletedStatus", difficulty, rounds);
            }
            else
            {
                this._settings.CompletedContainer.SetActive(false);
            }
                    

            _currentDifficulties = mapDefinition.Paths.GetAllDifficulties();

            // With zero or one difficulty there is nothing to choose, so the dropdown is hidden
            // and the campaign difficulty is left as it is.
            if (_currentDifficulties.Length <= 1)
            {
                this._settings.DifficultyDropdown.Active = false;
            }
            else
            {
                this._settings.DifficultyDropdown.Active = true;
                // Each label fills the label template with the prefix and the localized difficulty
                // name; the ?? guards a null result with an empty label.
                var difficultyOptions = _currentDifficulties.Select(diff =>
                        new UITextMeshDropdown.Option(this._localizationHandler.GetText("Campaign/Difficulty/Label",
                            this._localizationHandler.GetText("Campaign/Difficulty/Prefix"),
                            this._localizationHandler.GetText("Campaign/Difficulty/" + diff.ToString())) ?? ""
                            , "" , null, null))
                    .ToList();

                // The callback is cleared before options and value are set, so these calls do not
                // raise OnDifficultyChanged.
                this._settings.DifficultyDropdown.OnDropdownValueChanged = null;
                this._settings.DifficultyDropdown.SetDropdownOptions(difficultyOptions);

                var currentDifficulty = this._campaignState.Difficulty;

                // The current difficulty is kept if this map offers it, otherwise index 0 is used;
                // for example, with three offered and the state holding one not listed, the
                // dropdown shows index 0 and the next line writes the first offered difficulty
                // into the state.
                this._settings.DifficultyDropdown.DropdownValue = this._currentDifficulties.Contains(currentDifficulty) ? this._currentDifficulties.IndexOf(currentDifficulty) : 0;
                this._campaignState.Difficulty = this._currentDifficulties[this._settings.DifficultyDropdown.DropdownValue];
                this._settings.DifficultyDropdown.OnDropdownValueChanged = this.HandleDifficultyChanged;
            }

            // Reset on every Show, since an earlier map may have left the button disabled.
            this._settings.StartGameButton.Interactable = true;
            
            // The button stays disabled until the check finishes; the token is tied to the
            // button's destruction, so destroying it cancels the check.
            if (this._campaignDefinition.Type == CampaignType.Custom && this._profanityCacheManager.ShouldFilterProfanitiesOnThisPlatform())
            {
                this._settings.StartGameButton.Interactable = false;
                CheckProfanity(this._settings.StartGameButton.GetCancellationTokenOnDestroy()).Forget();
            }
            
            return;
        }

        /// <summary>
        /// Before Show no map is set; while the profanity check is pending or has disabled the
        /// button, confirm input also does nothing.
        /// </summary>
        private void HandleStartGameClicked()
        {
            if (this._mapDefinition == null || !this._settings.StartGameButton.Interactable)
                return;

            // The scene change waits for the save to complete, so the chosen difficulty and
            // progress are persisted before leaving the menu.
            this._stateHandler
                .Save(this._campaignState)
                .Wait(() =>
                {

                    // The provider data is resolved from the map and the current difficulty, and
                    // this same instance is bound on its own and inside LevelStartInfo.
                    var mapProviderData = this._campaignDefinition.GetProviderData(this._mapDefinition, this._campaignState.Difficulty);
                    
                    this._menuSystem.SceneLoader.StartAsyncOperation((container) =>
                    {
                        container.BindInstance(mapProviderData);
                        container.BindInstance(LevelType.Campaign);
                        // The start info carries the campaign and level identifiers, the
                        // difficulty, and the commanders, variables and wallets transferred into
                        // this level from its stored level state.
                        container.BindInstance(new LevelStartInfo()
                        {
                            Mode = AdventureGameMode.Campaign,
                            Campaign = new CampaignStartInfo()
                            {
                                CampaignIdentifier = _campaignState.Identifier,
                                CampaignLevelIdentifier = _mapDefinition.Identifier,
                                CampaignDifficulty = _campaignState.Difficulty,
                                TransferredCommanders = _campaignState.GetLevel(_mapDefinition).TransferredCommanders,
                                TransferredVariables = _campaignState.GetLevel(_mapDefinition).TransferredVariables,
                                TransferredWallets = _campaignState.GetLevel(_mapDefinition).TransferredWallets,
                            },
                            AppVersion = Application.version,
                            MapProviderData = mapProviderData
                        });
                        // The campaign game is bound once in the new container, under its own type
                        // and all its interfaces.
                        container.BindInterfacesAndSelfTo<AOCampaignGame>().AsSingle();
                    }, true);

                });

        }

        /// <summary>
        /// The gamepad callback can fire whenever input arrives, so this returns unless the replay
        /// button is active and enabled in the hierarchy.
        /// </summary>
        private void HandleReplayOutroClicked()
        {
            if (!this._settings.ReplayOutroButton.isActiveAndEnabled)
                return;

            // The cutscene scene loads without a loading screen and receives data naming this
            // campaign, its state and this map's identifier, with the two flags passed as they
            // stand.
            this._sceneLoader.Load(SceneType.Cutscene, new SceneLoaderOptions() { UseLoadingScreen = false }, (container) =>
                {
                    container.BindInstance(
                        new CutscenePlayer.CampaignCutsceneData(this._campaignDefinition, this._campaignState, false, true, this._mapDefinition.Identifier)
                    );
                }
            );
        }

        private void HandleSelectDifficulty()
        {
            // Reached from the gamepad extra button; it opens the dropdown so a pick can be made
            // without a pointer.
            this._settings.DifficultyDropdown.Show();
        }

        private void HandleDifficultyChanged()
        {
            // The dropdown index maps into _currentDifficulties as set in Show.
            this.OnDifficultyChanged?.Invoke(this._currentDifficulties[this._settings.DifficultyDropdown.DropdownValue]);
        }

        private string GetWinConditionText(AdventureWinCondition winCondition)
        {
            // Looks up the localized name under the key GameModes/{condition}/Name.
            return this._localizationHandler.GetText($"GameModes/{winCondition}/Name");
        }

        /// <summary>
        /// Returns an already completed false when the map has no custom portrait. Otherwise the
        /// returned Async completes inside the sprite callback, after the image is shown, sized and
        /// set up, and in this path it is completed only with true.
        /// </summary>
        private Async<bool> TryLoadCustomPortrait()
        {
            if (String.IsNullOrEmpty(this._mapDefinition.CustomPortrait))
                return Async.MakePrecompleted(false);

            Async<bool> loadAsync = new Async<bool>();

            this._campaignDefinition
                .LoadSprite(this._mapDefinition.CustomPortrait)
                .Wait((sprite) =>
                {
                    this._settings.PortraitImage.Active = true;
                    this._settings.PortraitImage.Sprite = sprite.Value;
                    this._settings.PortraitImage.SetNativeSize();
                    
                    CommanderHUDPortrait.SetupLargePortrait(_settings.PortraitImage.GetImage());

                    loadAsync.Complete(true);
                });

            return loadAsync;
        }

        private void LoadPortraitFromWielder()
        {
            ICommanderDefinition wielder;

            // The full identifier is tried first; if it is not found, only its last dot-separated
            // segment is looked up, so "a.b.Name" becomes "Name".
            if (this._wielderLookup.HasByName(this._mapDefinition.WielderIdentifier))
                wielder = this._wielderLookup.GetByName(this._mapDefinition.WielderIdentifier);
            else
            {
                string wielderName = this._mapDefinition.WielderIdentifier.Split('.', StringSplitOptions.None).Last();
                wielder = this._wielderLookup.GetByName(wielderName);
            }
                
            // When there is no wielder or no portrait to load, the image is hidden. Otherwise it
            // is shown right away and gets its sprite once loading ends.
            Async<Sprite> portrait = wielder?.LoadPortrait(CommanderPortraitType.PortraitUndamaged);
            if (portrait != null)
            {
                this._settings.PortraitImage.Active = true;
                portrait.Wait((portrait) =>
                {
                    this._settings.PortraitImage.Sprite = portrait;
                    this._settings.PortraitImage.SetNativeSize();

                    CommanderHUDPortrait.SetupLargePortrait(_settings.PortraitImage.GetImage());
                });

                return;
            }
                
            this._settings.PortraitImage.Active = false;
        }

        /// <summary>
        /// The result of IsMapFiltered for the provider path directly sets whether the start button
        /// can be used. A tooltip explains a denial, and it is cleared when the map passes.
        /// </summary>
        async UniTask CheckProfanity(CancellationToken cancellationToken)
        {
            var mapProviderData = this._campaignDefinition.GetProviderData(this._mapDefinition, this._campaignState.Difficulty);

            bool acceptedMap = await this._profanityCacheManager.IsMapFiltered(mapProviderData.path, cancellationToken);
            this._settings.StartGameButton.Interactable = acceptedMap;
            
            if (!this._settings.StartGameButton.Interactable)
            {
                this._settings.StartGameButton.Tooltip = new TooltipDescription(this._localizationHandler.GetText("Lobby/MapSelect/DeniedNotProfanityFiltered/Title"), this._localizationHandler.GetText("Lobby/MapSelect/DeniedNotProfanityFiltered/Description"), -1);
            }
            else
            {
                this._settings.StartGameButton.Tooltip = null;
            }
        }

        /// <summary>
        /// Scene references this view drives, serialized so they can be assigned in the Unity
        /// inspector.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public CanvasGroup MainCanvasGroup;
            public UITransform MainTransform;
            public UITextMesh MissionCounterText;
            public UITextMesh MapNameText;
            public UITextMesh DescriptionText;
            public UITextMesh WinConditionsHeaderText;
            public UITextMesh WinConditionsText;
            public GameObject CompletedContainer;
            public UITextMesh CompletedText;
            public UIButton StartGameButton;
            public UIButton ReplayOutroButton;
            public FactionUIController FactionUIController;
            public TeamColorController TeamColorController;
            public UIImage PortraitImage;
            public UIImage WielderFrameImage;
            public UITextMeshDropdown DifficultyDropdown;
        }
    }
}
