/*
 * Lets the host edit a working copy of the lobby's map settings, plus the game's name and
 * invite-only flag, and sends the copy on only when Apply is pressed. Show refills
 * _mapSettingsCopy from the lobby facade, rebuilds every row through Refresh, registers input
 * callbacks, pushes the selection layer and animates the panel in. Each row's callback writes
 * straight into the copy or into the pending name and invite fields. Some callbacks call Refresh
 * again so that rows can appear or vanish. Apply writes the name and flag onto the current
 * networked game and passes the copy to CloseAndStoreSettings. Cancel, the blocker, the exit-menu
 * input and Hide close the panel without sending anything.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Fennelia.Networking;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    /// <summary>
    /// The panel is built hidden in Awake, so Show must be called before it is displayed.
    /// </summary>
    public class LobbyMapSettingsMenu : MonoBehaviour
    {
        [Serializable] public class Settings { }
        /// <summary>
        /// Picks the lower clamp that TimeInputToTotalSeconds applies: Disabled gives 0 seconds,
        /// AdventureMinimum gives 30 and BattleMinimum gives 5.
        /// </summary>
        public enum ApplyTurnTimeMinLimit
        {
            Disabled,
            AdventureMinimum,
            BattleMinimum
        }

        /// <summary>
        /// AnimateEntry fades this group in and slides its RectTransform up into place.
        /// </summary>
        [SerializeField]
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Show turns this on and CloseAndStoreSettings turns it off, together with _uiBlocker.
        /// </summary>
        [SerializeField]
        private UITransform _container;

        /// <summary>
        /// Parent of the generated rows. Refresh destroys all its children before rebuilding.
        /// </summary>
        [SerializeField]
        private UITransform _contentContainer;

        [SerializeField]
        private UIButton _applyButton;

        [SerializeField]
        private UIButton _cancelButton;

        /// <summary>
        /// Show pushes this layer with the default selectable, and closing pops it.
        /// </summary>
        [SerializeField]
        private UISelectionLayer _selectionLayer;

        /// <summary>
        /// Refreshed after each rebuild except the one in Awake, and told to focus the default
        /// selectable one frame after Show.
        /// </summary>
        [SerializeField]
        private AutoScrollToSelected _autoScrollToSelected;

        /// <summary>
        /// Clicking the blocker behaves exactly like the cancel button.
        /// </summary>
        [SerializeField]
        private UIButton _uiBlocker;

        /// <summary>
        /// Supplies IsHosting, the lobby's authoritative MapSettings, the current map and the
        /// command that stores new settings.
        /// </summary>
        [Inject]
        private ICommonLobbyFacade _lobbyFacade;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        [Inject]
        private IInputManager _inputManager;

        /// <summary>
        /// Decides which groups of rows Refresh builds.
        /// </summary>
        [Inject]
        private NetworkLocation _networkLocation;

        /// <summary>
        /// The current game's properties hold the name and invite-only flag. They are read on every
        /// Refresh and written on Apply.
        /// </summary>
        [Inject]
        private ILavaNetManager _lavaNetManager;

        [Inject]
        private IUISelectionLayerStack _selectionLayerStack;

        [Inject]
        private IMenuFactoryCollection _factory;

        [Inject]
        private IClientSettings _clientSettings;

        /// <summary>
        /// Working copy that the rows edit. Show refills it with CopyFrom, and only Apply passes it
        /// to the lobby command.
        /// </summary>
        private MapSettings _mapSettingsCopy = new MapSettings();

        /// <summary>
        /// Pending game name. If it is empty when Apply is pressed, the game keeps its existing
        /// name.
        /// </summary>
        private string _gameName = string.Empty;
        /// <summary>
        /// Kept so that the turn-timer callback can focus the toggle after the list is rebuilt.
        /// </summary>
        private IUISelectableHolder _turnTimerSelection;
        private MenuFactoryController _controller;
        private bool isGameInviteOnly;
        /// <summary>
        /// The game-name field when that row exists, otherwise the resources multiplier dropdown.
        /// It becomes the layer default and the first focus.
        /// </summary>
        private Selectable _defaultSelectable;

        /// <summary>
        /// The controller must exist before Refresh(true) runs. The initial build skips the
        /// auto-scroll refresh. CloseAndStoreSettings(null) then hides the panel without sending
        /// any settings.
        /// </summary>
        private void Awake()
        {
            _controller = new MenuFactoryController(
                _factory,
                _clientSettings,
                _inputManager,
                _contentContainer,
                _localizationHandler,
                "Lobby/MapSettings"
            );
            Refresh(true);

            _applyButton.OnClicked += HandleApplyClicked;
            _cancelButton.OnClicked += HandleCancelClicked;
            _uiBlocker.OnClicked += HandleCancelClicked;

            CloseAndStoreSettings(null);
        }

        /// <summary>
        /// Removes the three click handlers that Awake added.
        /// </summary>
        private void OnDestroy()
        {
            _applyButton.OnClicked -= HandleApplyClicked;
            _cancelButton.OnClicked -= HandleCancelClicked;
            _uiBlocker.OnClicked -= HandleCancelClicked;
        }

        /// <summary>
        /// Rebuilds the whole list from the pending state. It is called from Awake, Show, the
        /// turn-timer toggle and the reset button. When not hosting it returns at once and leaves
        /// any existing rows in place.
        /// </summary>
        private void Refresh(bool isInitalizing = false)
        {
            if (!_lobbyFacade.IsHosting)
            {
                return;
            }

            // Old rows are destroyed and the controller cleared so that repeated calls do not
            // stack duplicate rows.
            _contentContainer.DestroyAllChildren();
            _controller.Clear();

            using (_controller.SetAutoNavigationMode(false))
            {
                // Re-read on every rebuild, so a pending name or invite change is replaced by the
                // game's stored values whenever the list is rebuilt, for example when turn timers
                // are toggled.
                _gameName = _lavaNetManager.currentGame.properties.gameName;
                isGameInviteOnly = _lavaNetManager.currentGame.properties.isInviteOnly;
                // Cleared so that the default selectable is chosen afresh for this build.
                _defaultSelectable = null;

                // Host-only rows: game name, invite-only, simultaneous turns and humans fighting
                // for hostiles.
                if (_networkLocation == NetworkLocation.Host)
                {
                    IUITextMeshInputField selectedType = _controller.AddInputField(
                        "GameName",
                        _gameName,
                        (value) =>
                        {
                            _gameName = value;
                        }
                    );
                    selectedType.SetContentType(InputFieldContentType.Standard);
                    _defaultSelectable = selectedType.MonoTransform.GetComponent<Selectable>();

                    _controller.AddDivider();

                    _controller.AddToggle(
                       "IsInviteOnly",
                       isGameInviteOnly,
                       (value) =>
                       {
                           isGameInviteOnly = value;
                       }
                    );

                    _controller.AddDivider();

                    _controller.AddToggle(
                       "SimultaneousTurns",
                       _mapSettingsCopy.SimultaneousTurns,
                       (value) =>
                       {
                           _mapSettingsCopy.SimultaneousTurns = value;
                       }
                    );

                    _controller.AddDivider();

                    _controller.AddToggle(
                       "HumansFightForHostiles",
                       _mapSettingsCopy.HumansFightForHostiles,
                       (value) =>
                       {
                           _mapSettingsCopy.HumansFightForHostiles = value;
                       }
                    );

                    _controller.AddDivider();
                }

                // Turn-timer and quick-battle rows are shown to the host or when offline.
                if (_networkLocation == NetworkLocation.Host || _networkLocation == NetworkLocation.Offline)
                {
                    // The callback rebuilds the list so the time fields appear or disappear.
                    // Refresh reassigns this field to the new toggle before FocusOn runs, so focus
                    // lands on the rebuilt toggle.
                    _turnTimerSelection = _controller.AddToggle(
                        "TurnTimers",
                        _mapSettingsCopy.TurnTimesEnabled,
                        (value) =>
                        {
                            _mapSettingsCopy.TurnTimesEnabled = value;
                            Refresh();
                            _turnTimerSelection.FocusOn();
                        }
                    );

                    if (_mapSettingsCopy.TurnTimesEnabled)
                    {
                        // SplitTime turns stored seconds into minutes and seconds, for example 150
                        // becomes (2, 30).
                        var turnTimeBase = SplitTime(_mapSettingsCopy.TurnTimeBase);
                        _controller.AddTimeInputField(
                            "AdvTurnTimeBase",
                            turnTimeBase.Item1,
                            turnTimeBase.Item2,
                            5,
                            300,
                            (minutes, seconds) =>
                            {
                                // No minimum is applied here, so the value is clamped to 0..5999.
                                // For example, 2 minutes 30 seconds is stored as 150.
                                _mapSettingsCopy.TurnTimeBase = TimeInputToTotalSeconds(minutes, seconds);
                            }
                        );

                        var turnTimePerCommander = SplitTime(_mapSettingsCopy.TurnTimePerCommander);
                        _controller.AddTimeInputField(
                            "AdvTurnTimePerCommander",
                            turnTimePerCommander.Item1,
                            turnTimePerCommander.Item2,
                            5,
                            300,
                            (minutes, seconds) =>
                            {
                                _mapSettingsCopy.TurnTimePerCommander = TimeInputToTotalSeconds(minutes, seconds);
                            }
                        );

                        var turnTimePerTown = SplitTime(_mapSettingsCopy.TurnTimePerTown);
                        _controller.AddTimeInputField(
                            "AdvTurnTimePerTown",
                            turnTimePerTown.Item1,
                            turnTimePerTown.Item2,
                            5,
                            300,
                            (minutes, seconds) =>
                            {
                                _mapSettingsCopy.TurnTimePerTown = TimeInputToTotalSeconds(minutes, seconds);
                            }
                        );

                        var turnTimeMax = SplitTime(_mapSettingsCopy.TurnTimeMax);
                        // The maximum-time field gets 15 and 1200 where the other time fields get
                        // 5 and 300.
                        _controller.AddTimeInputField(
                            "AdvTurnTimeMax",
                            turnTimeMax.Item1,
                            turnTimeMax.Item2,
                            15,
                            1200,
                            (minutes, seconds) =>
                            {
                                // AdventureMinimum raises short inputs: 0 minutes 10 seconds gives
                                // 10, which is clamped to 30.
                                _mapSettingsCopy.TurnTimeMax = TimeInputToTotalSeconds(
                                    minutes,
                                    seconds,
                                    ApplyTurnTimeMinLimit.AdventureMinimum
                                );
                            }
                        );

                        var turnTimePreviouslyTimedOut = SplitTime(_mapSettingsCopy.TurnTimeIfPreviouslyTimedOut);
                        _controller.AddTimeInputField(
                            "AdvTurnTimePreviouslyTimedOut",
                            turnTimePreviouslyTimedOut.Item1,
                            turnTimePreviouslyTimedOut.Item2,
                            5,
                            300,
                            (minutes, seconds) =>
                            {
                                _mapSettingsCopy.TurnTimeIfPreviouslyTimedOut = TimeInputToTotalSeconds(
                                    minutes,
                                    seconds,
                                    ApplyTurnTimeMinLimit.AdventureMinimum
                                );
                            }
                        );

                        var turnTimeBattleNoStrike = SplitTime(_mapSettingsCopy.TurnTimeBattleNoStrike);
                        _controller.AddTimeInputField(
                            "BattleTurnTimeStandard",
                            turnTimeBattleNoStrike.Item1,
                            turnTimeBattleNoStrike.Item2,
                            5,
                            300,
                            (minutes, seconds) =>
                            {
                                // BattleMinimum: 0 minutes 3 seconds gives 3, which is clamped to
                                // 5.
                                _mapSettingsCopy.TurnTimeBattleNoStrike = TimeInputToTotalSeconds(
                                    minutes,
                                    seconds,
                                    ApplyTurnTimeMinLimit.BattleMinimum
                                );
                            }
                        );

                        var turnTimeBattleWithStrike = SplitTime(_mapSettingsCopy.TurnTimeBattleWithStrike);
                        _controller.AddTimeInputField(
                            "BattleTurnTimePreviouslyTimedOut",
                            turnTimeBattleWithStrike.Item1,
                            turnTimeBattleWithStrike.Item2,
                            5,
                            300,
                            (minutes, seconds) =>
                            {
                                _mapSettingsCopy.TurnTimeBattleWithStrike = TimeInputToTotalSeconds(
                                    minutes,
                                    seconds,
                                    ApplyTurnTimeMinLimit.BattleMinimum
                                );
                            }
                        );

                        // Copies only the seven turn-time values from a freshly constructed
                        // MapSettings and leaves every other setting alone. It then rebuilds so
                        // the fields show the new values.
                        _controller.AddButton(
                            "TurnTimersResetToDefaults",
                            () =>
                            {
                                var defaultSettings = new MapSettings();
                                _mapSettingsCopy.TurnTimeBase = defaultSettings.TurnTimeBase;
                                _mapSettingsCopy.TurnTimePerCommander = defaultSettings.TurnTimePerCommander;
                                _mapSettingsCopy.TurnTimePerTown = defaultSettings.TurnTimePerTown;
                                _mapSettingsCopy.TurnTimeMax = defaultSettings.TurnTimeMax;
                                _mapSettingsCopy.TurnTimeIfPreviouslyTimedOut = defaultSettings.TurnTimeIfPreviouslyTimedOut;
                                _mapSettingsCopy.TurnTimeBattleNoStrike = defaultSettings.TurnTimeBattleNoStrike;
                                _mapSettingsCopy.TurnTimeBattleWithStrike = defaultSettings.TurnTimeBattleWithStrike;

                                Refresh();
                            },
                            MenuColor.Blue
                        );
                    }
                    _controller.AddDivider();

                    _controller.AddTextMeshEnumDropdown(
                        "ForceQuickbattles",
                        _mapSettingsCopy.ForceQuickbattles,
                        (value) =>
                        {
                            _mapSettingsCopy.ForceQuickbattles = value;
                        },
                        false
                    );

                    _controller.AddDivider();
                }

                // Rows from here on are built for every location that passes the hosting check.
                var resourcesDropdown = _controller.AddTextMeshEnumDropdown(
                    "ResourcesMultiplier",
                    _mapSettingsCopy.ResourcesMultiplier,
                    (value) =>
                    {
                        _mapSettingsCopy.ResourcesMultiplier = value;
                    },
                    false
                );

                // Fallback default when the host-only name field was not built.
                if (_defaultSelectable == null)
                {
                    _defaultSelectable = resourcesDropdown.GetSelectable();
                }

                _controller.AddDivider();

                _controller.AddTextMeshEnumDropdown(
                    "DwellingMultiplier",
                    _mapSettingsCopy.DwellingMultiplier,
                    (value) =>
                    {
                        _mapSettingsCopy.DwellingMultiplier = value;
                    },
                    false
                );

                _controller.AddDivider();

                // The dropdown index is stored directly as WielderCap. Index 0 is shown as the
                // localized default text and indices 1 to 9 as their numbers.
                _controller.AddTextMeshDropdown(
                    "WielderCap",
                    GetDropdownValues(_localizationHandler),
                    _mapSettingsCopy.WielderCap,
                    (value) =>
                    {
                        _mapSettingsCopy.WielderCap = value;
                    }
                );

                _controller.AddDivider();

                AddHostileInitialSizeDropdown(
                    "HostileInitialSize",
                    _mapSettingsCopy.HostileInitialSize,
                    (value) =>
                    {
                        _mapSettingsCopy.HostileInitialSize = value;
                    }
                );

                _controller.AddDivider();

                AddHostileGrowthSpeedDropdown(
                    "HostileGrowthRate",
                    _mapSettingsCopy.HostileGrowthRate,
                    (value) =>
                    {
                        _mapSettingsCopy.HostileGrowthRate = value;
                    }
                );

                _controller.AddDivider();

                AddInitialExplorationDropdown(
                    "InitialExploration",
                    _mapSettingsCopy.InitialExploration,
                    (value) =>
                    {
                        _mapSettingsCopy.InitialExploration = value;
                    }
                );

                _controller.AddDivider();

                _controller.AddInputField(
                    "RandomSeed",
                    _mapSettingsCopy.RandomSeed,
                    (value) =>
                    {
                        // Text that does not parse as a uint, such as an empty string, "-5" or
                        // anything above 4294967295, stores 0.
                        uint randomSeed;
                        _mapSettingsCopy.RandomSeed = uint.TryParse(value, out randomSeed) ? randomSeed : 0;
                    }
                ).SetContentType(InputFieldContentType.IntegerNumber);

                _controller.AddDivider();

                var randomEventsSelection = _controller.AddToggle(
                    "DisableRandomEvents",
                    _mapSettingsCopy.DisableRandomEvents,
                    (value) =>
                    {
                        _mapSettingsCopy.DisableRandomEvents = value;
                    }
                );

                // Cancel's explicit navigation: right goes to Apply and up goes to the
                // random-events toggle, which is the last row. It is rebuilt on each Refresh
                // because that toggle is recreated.
                Navigation navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnRight = _applyButton.GetSelectable(),
                    selectOnUp = randomEventsSelection.GetSelectable()
                };
                _cancelButton.GetSelectable().navigation = navigation;

                // Skipped for the build in Awake.
                if (!isInitalizing)
                {
                    _autoScrollToSelected.Refresh();
                }
            }
        }

        /// <summary>
        /// Waits one frame, then forces the auto-scroller to focus the default selectable. Show
        /// starts it without awaiting it.
        /// </summary>
        private async UniTask StartRoutine()
        {
            await UniTask.NextFrame();
            _autoScrollToSelected.ForceFocusOn(_defaultSelectable);
        }

        /// <summary>
        /// Order matters here. Settings are copied before Refresh so the rows show the lobby's
        /// values, and Refresh runs before DefaultSelectable is assigned because Refresh chooses
        /// it. In gamepad mode at the time Show runs, the UI Cancel action applies instead of
        /// cancelling, while ExitMenu always cancels.
        /// </summary>
        public void Show()
        {
            _container.Active = true;
            _uiBlocker.Active = true;

            _mapSettingsCopy.CopyFrom(_lobbyFacade.MapSettings);
            Refresh();

            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.ExitMenu, HandleCancelClicked);
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Cancel, HandleApplyClicked);
            }

            _selectionLayer.DefaultSelectable = _defaultSelectable;
            _selectionLayerStack.Push(_selectionLayer);
            this.StartRoutine().Forget();

            AnimateEntry();
        }

        /// <summary>
        /// Kills running tweens on the canvas group, then fades it from 0 to 1 over 0.2 s. The rect
        /// is shifted down by 15% of the screen height (162 units at 1080 pixels) and its anchored
        /// Y is tweened back to 0 with OutCubic over 0.2 s.
        /// </summary>
        private void AnimateEntry()
        {
            var rect = _canvasGroup.GetComponent<RectTransform>();

            _canvasGroup.DOKill();

            _canvasGroup.alpha = 0f;
            _canvasGroup.DOFade(1, 0.2f);

            rect.localPosition += Vector3.down * (Screen.height * 0.15f);
            rect.DOAnchorPosY(0, 0.2f).SetEase(Ease.OutCubic);
        }

        /// <summary>
        /// Hides the panel, pops the selection layer and unregisters this object from the input
        /// manager. Awake also reaches this before any Show. Null closes without sending. Any other
        /// value is passed to SetMapSettings.
        /// </summary>
        private void CloseAndStoreSettings(MapSettings settings)
        {
            _container.Active = false;
            _uiBlocker.Active = false;
            _selectionLayerStack.TryPop(_selectionLayer);
            _inputManager.Unregister(this);

            if (settings != null)
            {
                _lobbyFacade.Commands.SetMapSettings(settings);
            }
        }

        /// <summary>
        /// The invite flag is always written to the current game, but the name only when it is not
        /// empty. The settings copy is then handed on.
        /// </summary>
        private void HandleApplyClicked()
        {
            if (!string.IsNullOrEmpty(_gameName))
            {
                _lavaNetManager.currentGame.properties.gameName = _gameName;
            }
            _lavaNetManager.currentGame.properties.isInviteOnly = isGameInviteOnly;

            CloseAndStoreSettings(_mapSettingsCopy);
        }

        /// <summary>
        /// Same as cancelling: the panel closes and nothing is sent.
        /// </summary>
        public void Hide()
        {
            CloseAndStoreSettings(null);
        }

        private void HandleCancelClicked()
        {
            CloseAndStoreSettings(null);
        }

        /// <summary>
        /// Options follow the order of Enum.GetValues, which .NET sorts by underlying value, and
        /// the selection callback maps the index back through the same array. An underlying value
        /// of 100 shows the Normal text, and any other value shows the Percentage text formatted
        /// with that number. If currentValue matches no member, index 0 is selected.
        /// </summary>
        private IUITextMeshDropdown AddHostileInitialSizeDropdown(
            string textKey,
            HostileInitialSize currentValue,
            Action<HostileInitialSize> setValue
        )
        {
            var options = new List<UITextMeshDropdown.Option>();

            int currentIndex = 0;
            var hostileInitialsizes = (HostileInitialSize[])Enum.GetValues(typeof(HostileInitialSize));
            for (int i = 0; i < hostileInitialsizes.Length; i++)
            {
                var type = hostileInitialsizes[i];
                var typeInt = (int)type;
                var translatedText = typeInt == 100
                    ? _localizationHandler.GetText("Lobby/MapSettings/HostileInitialSize/Normal")
                    : _localizationHandler.GetText("Lobby/MapSettings/HostileInitialSize/Percentage", typeInt);
                options.Add(new UITextMeshDropdown.Option(translatedText));

                if (type == currentValue)
                {
                    currentIndex = i;
                }
            }

            return _controller.AddTextMeshDropdown(
                textKey,
                options,
                currentIndex,
                (newIndex) =>
                {
                    var hostileInitialSizeValue = (HostileInitialSize[])Enum.GetValues(typeof(HostileInitialSize));
                    var newHostileSize = hostileInitialSizeValue.GetValue(newIndex);
                    setValue?.Invoke((HostileInitialSize)newHostileSize);
                }
            );
        }

        /// <summary>
        /// The localization key is built from the enum type name and member name, such as
        /// Lobby/MapSettings/HostileGrowthSpeed/&lt;member&gt;. The member equal to the current
        /// map's HostileGrowthPercentage gets the localized Default text appended after a dash. As
        /// above, indices map back through the Enum.GetValues order, and an unmatched currentValue
        /// selects index 0.
        /// </summary>
        private IUITextMeshDropdown AddHostileGrowthSpeedDropdown(
            string textKey,
            HostileGrowthSpeed currentValue,
            Action<HostileGrowthSpeed> setValue
        )
        {
            var options = new List<UITextMeshDropdown.Option>();

            int currentIndex = 0;
            var hostileGrowthSpeeds = (HostileGrowthSpeed[])Enum.GetValues(typeof(HostileGrowthSpeed));
            for (int i = 0; i < hostileGrowthSpeeds.Length; i++)
            {
                var type = hostileGrowthSpeeds[i];
                var isMapDefault = type == _lobbyFacade.CurrentMap.HostileGrowthPercentage;
                var translatedTypeName = _localizationHandler.GetText($"Lobby/MapSettings/{type.GetType().Name}/{type}");

                var translatedText = isMapDefault
                    ? $"{translatedTypeName} - {_localizationHandler.GetText("Lobby/MapSettings/HostileGrowthRate/Default")}"
                    : translatedTypeName;

                options.Add(new UITextMeshDropdown.Option(translatedText));

                if (type == currentValue)
                {
                    currentIndex = i;
                }
            }

            return _controller.AddTextMeshDropdown(
                textKey,
                options,
                currentIndex,
                (newIndex) =>
                {
                    var hostileGrowthSpeedValue = (HostileGrowthSpeed[])Enum.GetValues(typeof(HostileGrowthSpeed));
                    var newHostileSpeed = hostileGrowthSpeedValue.GetValue(newIndex);
                    setValue?.Invoke((HostileGrowthSpeed)newHostileSpeed);
                }
            );
        }

        /// <summary>
        /// Same pattern as the growth dropdown, without the map-default suffix. An unmatched
        /// currentValue selects index 0.
        /// </summary>
        private IUITextMeshDropdown AddInitialExplorationDropdown(
            string textKey,
            InitialExploration currentValue,
            Action<InitialExploration> setValue
        )
        {
            var options = new List<UITextMeshDropdown.Option>();

            int currentIndex = 0;
            var initialExplorations = (InitialExploration[])Enum.GetValues(typeof(InitialExploration));
            for (int i = 0; i < initialExplorations.Length; i++)
            {
                var type = initialExplorations[i];
                var combinedText = _localizationHandler.GetText($"Lobby/MapSettings/{type.GetType().Name}/{type}");
                options.Add(new UITextMeshDropdown.Option(combinedText));

                if (type == currentValue)
                {
                    currentIndex = i;
                }
            }

            return _controller.AddTextMeshDropdown(
                textKey,
                options,
                currentIndex,
                (newIndex) =>
                {
                    var startingExplorationValue = (InitialExploration[])Enum.GetValues(typeof(InitialExploration));
                    var newStartingExploration = startingExplorationValue.GetValue(newIndex);
                    setValue?.Invoke((InitialExploration)newStartingExploration);
                }
            );
        }

        /// <summary>
        /// Whole minutes and zero-padded seconds as strings, for example 125 gives ("2", "05") and
        /// 3600 gives ("60", "00").
        /// </summary>
        private (string, string) SplitTimeForDisplay(int totalInSeconds)
        {
            var original = TimeSpan.FromSeconds(totalInSeconds);
            var minutes = (int)Math.Floor(original.TotalMinutes);

            return (minutes.ToString(), original.Seconds.ToString("D2"));
        }

        /// <summary>
        /// Integer division and remainder, for example 125 gives (2, 5). A negative input gives
        /// negative parts, for example -70 gives (-1, -10).
        /// </summary>
        private (int, int) SplitTime(int totalInSeconds)
        {
            return (totalInSeconds / 60, totalInSeconds % 60);
        }

        /// <summary>
        /// Ten options for indices 0 to 9. Index 0 is the localized default text.
        /// </summary>
        public static List<UITextMeshDropdown.Option> GetDropdownValues(ILocalizationHandler localizationHandler)
        {
            var options = new List<UITextMeshDropdown.Option>();
            for (int i = 0; i < 10; i++)
            {
                options.Add(
                    new UITextMeshDropdown.Option(
                        i == 0 ? localizationHandler.GetText("Lobby/MapSettings/WielderCap/Default") : i.ToString()
                    )
                );
            }
            return options;
        }

        /// <summary>
        /// Computes minutes × 60 + seconds, then clamps it between the chosen minimum and 5999,
        /// which is 99:59. Seconds above 59 are accepted, for example 1 minute 90 seconds gives
        /// 150. An input of 100 minutes gives 6000, which is clamped to 5999.
        /// </summary>
        public static int TimeInputToTotalSeconds(
            int minutes,
            int seconds,
            ApplyTurnTimeMinLimit minLimit = ApplyTurnTimeMinLimit.Disabled
        )
        {
            var totalSeconds = minutes * 60 + seconds;
            var lowerClamp = 0;
            if (minLimit == ApplyTurnTimeMinLimit.AdventureMinimum)
            {
                lowerClamp = 30;
            }
            if (minLimit == ApplyTurnTimeMinLimit.BattleMinimum)
            {
                lowerClamp = 5;
            }

            var upperClamp = 5999;
            return Math.Clamp(totalSeconds, lowerClamp, upperClamp);
        }
    }
}
