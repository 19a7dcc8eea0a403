/*
 * Shows one featured mod for the current week of the year in the main menu, with its name, author,
 * tags and image, and a button that installs the mod or starts a local adventure on its map.
 * Initialize runs after injection and again on every game config change while the object is
 * enabled. It checks a visibility flag and a minimum number of completed games, then loads the mod
 * reference under a cancellation source that OnDisable and a loss of mod permission cancel.
 * LoadModReference waits for the downloadable content privilege and for mod manager setup, then
 * LoadMod fills the UI and fades the panel in. Clicks on either button go to HandleButtonClicked,
 * which branches on whether the mod is installed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Analytics.Events;
using Bitwave.Platform;
using Bitwave.Platform.ModIO;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu.Mods
{
    public class MapOfTheWeek : MonoBehaviour
    {
        [Inject]
        private IModManager _modManager;
        
        [Inject]
        private IGameConfig _gameConfig;
        
        [Inject]
        private IMenuSystem _menuSystem;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        [Inject]
        private IPlayerPrefs _playerPrefs;
        
        [Inject]
        private IAdventureMapSubprovider _adventureMapSubprovider;

        [Inject]
        private ILog _log;
        
        [Inject] 
        private IModEvents _modEvents;

        /// <summary>
        /// Optional, so this can be null; ShowModScene then loads the mod browser through the scene
        /// loader instead.
        /// </summary>
        [Inject(Optional = true)] MainMenuManagerContainer _mainMenuManagerContainer;

        [Inject]
        private IPlayerStatsReader _playerStatsReader;

        [Inject]
        private IUserPrivilegeManager _privilegeManager;

        [Inject]
        private IClientSettings _clientSettings;

        /// <summary>
        /// Keeps the reference that was serialized under the name _container.
        /// </summary>
        [FormerlySerializedAs("_container")]
        [SerializeField] private CanvasGroup _containerCanvasGroup;
        [SerializeField] private RawImage _image;
        [SerializeField] private UITextMesh _name;
        [SerializeField] private UIButton _button;
        /// <summary>
        /// Shown exactly when _downloading is hidden, and its position anchors the authentication
        /// popup.
        /// </summary>
        [SerializeField] private UIButton _fakeButton;
        [SerializeField] private Transform _downloading;
        [SerializeField] private UITextMesh _authorName;
        [SerializeField] private UITextMesh _tags;

        /// <summary>
        /// Set only by LoadMod; the click handlers read it without a null check.
        /// </summary>
        private IModReference _currentMod;
        /// <summary>
        /// Replaced on each Initialize, cancelled by OnDisable and OnPrivilegesChanged, and set to
        /// null once a load finishes.
        /// </summary>
        private CancellationTokenSource _cancellation;

        /// <summary>
        /// An early return here leaves the panel and any load already running as they were.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            if (!_gameConfig.GetValue("modding.mapOfTheWeek.visible", false))
            {
                return;
            }

            var totalGamesCompleted = GetTotalGamesCompleted();
            // With the default of 5, a player with 3 offline and 1 online completed games has 4,
            // so nothing is shown.
            var minTotalGamesCompleted = _gameConfig.GetValue("modding.mapOfTheWeek.minCompletedGames", 5);
            if (totalGamesCompleted < minTotalGamesCompleted)
            {
                return;
            }

            var week = GetCurrentWeekNumber();
            // In week 23 the key is "modding.mapOfTheWeek.23"; a missing or empty value means no
            // featured mod that week.
            var modId = _gameConfig.TryGetValue($"modding.mapOfTheWeek.{week}", string.Empty);
            if (string.IsNullOrEmpty(modId))
            {
                return;
            }

            // Cancels a load that an earlier call started, so two loads cannot both fill the UI.
            _cancellation?.Cancel();
            _cancellation = new CancellationTokenSource();
            
            // Not awaited: the load runs in the background while the handlers below are attached.
            LoadModReference(modId, _cancellation.Token);

            // Removing before adding keeps a single subscription when config changes call
            // Initialize again.
            _button.OnClicked -= HandleButtonClicked;
            _button.OnClicked += HandleButtonClicked;
            
            _fakeButton.OnClicked -= HandleButtonClicked;
            _fakeButton.OnClicked += HandleButtonClicked;

            _privilegeManager.OnPrivilegesChanged -= OnPrivilegesChanged;
            _privilegeManager.OnPrivilegesChanged += OnPrivilegesChanged;
        }

        private void Awake()
        {
            // The panel stays hidden until LoadMod fades it in.
            _containerCanvasGroup.gameObject.SetActive(false);
            SetIsDownloading(false);
        }

        private void OnDestroy()
        {
            _privilegeManager.OnPrivilegesChanged -= OnPrivilegesChanged;
            
            _button.OnClicked -= HandleButtonClicked;
            _fakeButton.OnClicked -= HandleButtonClicked;
        }

        private void OnPrivilegesChanged()
        {
            // Only a switch to mods disabled has an effect here; turning mods back on does not
            // reload the panel.
            if (!_clientSettings.EnableMods)
            {
                _cancellation?.Cancel();
                _containerCanvasGroup.gameObject.SetActive(false);
            }
        }

        private void HandleButtonClicked()
        {
            if (!_currentMod.IsInstalled())
            {
                // Install and Play are async, and their tasks are discarded here.
                Install();
            }
            else
            {
                Play();
            }
        }

        private async UniTask LoadModReference(string modId, CancellationToken cancellationToken)
        {
            // Ensure permissions for using downloadable content
            if (!await _privilegeManager.RequestPrivilege(UserPrivilege.UseDownloadableContent, false, cancellationToken))
            {
                // If the privilege is denied, nothing is shown and _cancellation keeps its source.
                return;
            }
            
            while (!_modManager.IsSetup)
            {
                // Checks once per frame until the mod manager reports it is set up; cancellation
                // ends the wait.
                await UniTask.Yield(cancellationToken);
            }

            var mod = await _modManager.LoadModReference(modId, cancellationToken);
            if (mod != null)
            {
                await LoadMod(mod);
            }

            // Cleared after the load so a later OnDisable has nothing left to cancel.
            _cancellation = null;
        }

        private void OnEnable()
        {
            // Config changes trigger Initialize only while this component is enabled.
            _gameConfig.OnChanged += Initialize;
        }

        private void OnDisable()
        {
            _gameConfig.OnChanged -= Initialize;

            _cancellation?.Cancel();
        }

        private void SetIsDownloading(bool isLoading)
        {
            _downloading.gameObject.SetActive(isLoading);
            // The downloading indicator and the fake button are never shown together.
            _fakeButton.gameObject.SetActive(!isLoading);
        }

        private async UniTask LoadMod(IModReference mod)
        {
            _currentMod = mod;

            _name.Text = mod.Name;
            _authorName.Text = mod.CreatorName;
            
            // Tags ["Campaign", "Large"] become "Campaign, Large".
            var tags = string.Join(", ", mod.Tags);
            _tags.Text = tags;

            var texture = await mod.LoadImage();
            // A missing texture keeps whatever image the RawImage already had.
            if (_image != null && texture != null)
            {
                _image.texture = texture;
                SetAspect(_image);
            }

            // Starts transparent and fades to full opacity over 0.2 seconds.
            _containerCanvasGroup.alpha = 0;
            _containerCanvasGroup.gameObject.SetActive(true);
            _containerCanvasGroup.DOFade(1, 0.2f);
        }

        private void SetAspect(RawImage image)
        {
            if (image == null || image.texture == null)
            {
                return;
            }
            
            // The float cast prevents integer division: 1920 by 1080 gives 1.777 rather than 1.
            // The image must have an AspectRatioFitter.
            var aspect = (float) image.texture.width / image.texture.height;
            var ratio = image.GetComponent<AspectRatioFitter>();
            ratio.aspectRatio = aspect;
        }

        private async UniTask Install()
        {
            _modEvents.MapOfTheWeek(_currentMod.Id, "Install");
            
            SetIsDownloading(true);
            var result = await _currentMod.Install();
            // A failed install leads to a popup asking the player to authenticate, placed at the
            // fake button.
            if (!result.Item1)
            {
                _menuSystem
                    .ShowConfirmPopup(_localizationHandler.GetText("Modding/AuthenticationWarning/Header"), _localizationHandler.GetText("Modding/AuthenticationWarning/Text"), _fakeButton.transform.position)
                    .Wait(confirmed =>
                    {
                        if (confirmed) //The player wants to authenticate
                        {
                            _modEvents.MapOfTheWeek(_currentMod.Id, "Authenticate");
                            ShowModScene();
                        }
                    });
                // This runs right after the popup opens, not after the player answers it.
                SetIsDownloading(false);
            }
            else
            {
                // A successful install goes straight into Play, and the indicator stays up until
                // Play returns.
                await Play();
                SetIsDownloading(false);
            }
        }

        private async UniTask Play()
        {
            _modEvents.MapOfTheWeek(_currentMod.Id, "Play");

            var assets = new List<(FileSystemPath, string, string)>();
            await _adventureMapSubprovider.ListAllLevels(assets);

            foreach (var asset in assets)
            {
                // A level belongs to this mod when the second tuple item equals the mod id; the
                // first match wins.
                if (asset.Item2.Equals(_currentMod.Id))
                {
                    // A path ending in Foo.map is stored as "Foo", the form the lobby map
                    // preference expects.
                    var fileName = System.IO.Path.GetFileNameWithoutExtension(asset.Item1.ToString());
                    _playerPrefs.SetString("adventure.lobby.map", fileName);
                    _menuSystem.SceneLoader.StartAsyncOperation(container =>
                    {
                        // The loaded scene gets a local adventure operation as a singleton and a
                        // local network location.
                        container.BindInterfacesAndSelfTo<AOLocalAdventure>().AsSingle();
                        container.BindInstance(NetworkLocation.Local);
                    }, true);

                    return;
                }
            }

            // Reached only when no listed level carries this mod's id.
            _log.Warning("Could not find map of the week for mod " + _currentMod.Id);
        }

        private void ShowModScene()
        {
            // Inside the main menu the scene switches in place. Otherwise the mod browser loads
            // without a loading screen, told to set up from the map of the week and to return to
            // the main menu.
            if (_mainMenuManagerContainer != null && _mainMenuManagerContainer.CurrentManager != null)
            {
                _mainMenuManagerContainer.CurrentManager.ChangeScene(MainMenuSceneType.ModBrowser);
            }
            else
            {
                _menuSystem.SceneLoader.Load(MainMenuSceneType.ModBrowser, SceneLoaderOptions.NoLoadingScreen, container =>
                {
                    container.BindInstance(BrowserStartMode.SetupFromMapOfTheWeek);
                    container.BindInstance(new ReturnScene(MainMenuSceneType.MainMenu));
                });
            }
        }
        
        private static int GetCurrentWeekNumber()
        {
            // Weeks start on Monday, and week 1 is the first week with at least four days in the
            // new year. Local time is used, so the value changes at local midnight on Monday and
            // ranges from 1 to 53.
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
        
        private int GetTotalGamesCompleted()
        {
            var offline = _playerStatsReader.ReadonlyStats.OfflineReadonly;
            var offlineGamesCompleted = offline.GamesCompleted;

            var online = _playerStatsReader.ReadonlyStats.OnlineReadonly;
            var onlineGamesCompleted = online.GamesCompleted;

            // Offline and online completions count together, so 2 plus 3 makes 5.
            return offlineGamesCompleted + onlineGamesCompleted;
        }
    }
}
