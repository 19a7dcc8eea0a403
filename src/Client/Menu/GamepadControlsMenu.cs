/*
 * Runs a gamepad controls overlay that shows the button layout for the current controller and a
 * tab: adventure, battle or menu. Show activates the object, listens for control changes,
 * registers cancel and tab-switch input callbacks, pushes a selection layer, picks the starting
 * tab from the current scene and returns an Async. Hide undoes each of these and completes that
 * Async. Refresh picks which controller diagram to show from the platform, then from the connected
 * gamepad type. RefreshCurrentTab fills that diagram's labels with localized text and input tags
 * for the current tab. Because _showAsync doubles as the shown flag, repeated Show or Hide calls
 * do nothing extra.
 */
using System;
using DG.Tweening;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Icons;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class GamepadControlsMenu : MonoBehaviour, IGamepadControlsMenu
    {
        /// <summary>
        /// RefreshCurrentTab's switches cover exactly these three values and throw on any other, so
        /// a new value needs a case in both switches.
        /// </summary>
        private enum Tab
        {
            Adventure,
            Battle,
            UI
        }
        
        #region Interface
        
        /// <summary>
        /// A non-null _showAsync is the only "shown" flag; Show sets it as its last step and Hide
        /// clears it before completing.
        /// </summary>
        private bool IsShowing => _showAsync != null;

        #endregion Interface

        #region Inspector
        
        /// <summary>
        /// Pushed onto the selection stack in Show and popped in Hide, so the two calls must stay
        /// paired.
        /// </summary>
        [SerializeField] private UISelectionLayer _selectionLayer;

        [Header("Title")]
        [SerializeField] private UITextMesh _tabTitleLabel;
        /// <summary>
        /// Punch-animated on a tab switch: the left icon for a negative direction, the right icon
        /// for a positive one.
        /// </summary>
        [SerializeField] private InputIcon _leftTabInputIcon; 
        [SerializeField] private InputIcon _rightTabInputIcon;
        
        /// <summary>
        /// Refresh enables exactly one of these diagrams and disables the rest.
        /// </summary>
        [Header("Entries")]
        [SerializeField] private GamepadControlsEntry _steamDeckEntry;
        [SerializeField] private GamepadControlsEntry _xboxEntry;
        [SerializeField] private GamepadControlsEntry _proControllerEntry;
        [SerializeField] private GamepadControlsEntry _ps5Entry;
        /// <summary>
        /// Only one of these two images is active: the console image on the PS5 platform and the PC
        /// image everywhere else.
        /// </summary>
        [SerializeField] private Image _ps5PCImage;
        [SerializeField] private Image _ps5ConsoleImage;

        #endregion Inspector
        
        #region Dependencies
        
        [Inject] private readonly IInputManager _inputManager = null;
        [Inject] private readonly IUISelectionLayerStack _selectionLayerStack = null;
        [Inject] private readonly PlatformInformation _platformInformation = null;
        [Inject] private readonly ILocalizationHandler _localization = null;
        /// <summary>
        /// Optional binding; when it is absent, the null-conditional switch in Show falls through
        /// to the menu tab.
        /// </summary>
        [InjectOptional] private readonly ISceneLoader _sceneLoader = null;
        
        #endregion Dependencies
        
        #region Private Fields
        
        private Async _showAsync;

        private Tab _currentTab;
        
        /// <summary>
        /// Stays null until Refresh maps a known controller. A later Unknown gamepad leaves the
        /// previous entry in place.
        /// </summary>
        private GamepadControlsEntry _currentEntry;

        /// <summary>
        /// Start fills this and then deactivates the object, so the menu stays hidden until Show.
        /// Refresh walks it to hide the unused diagrams.
        /// </summary>
        private GamepadControlsEntry[] _entries;
        
        #endregion Private Fields
        
        #region MonoBehaviour Callbacks
        
        private void Start()
        {
            _entries = new[]
            {
                _steamDeckEntry,
                _xboxEntry,
                _proControllerEntry,
                _ps5Entry
            };
            
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Does nothing when not shown. Otherwise it removes the callbacks, pops the layer and
            // completes the Async, so awaiting callers are released when the object is destroyed
            // mid-show.
            Hide();
        }
        
        #endregion MonoBehaviour Callbacks

        public Async Show(InputLevel inputLevel)
        {
            // A second Show returns the pending Async without registering handlers again, which
            // would double them. The new inputLevel is ignored.
            if(IsShowing)
                return _showAsync;

            gameObject.SetActive(true);
            
            _inputManager.OnControlsChanged += HandleControlsChanged;
            // Cancel closes the menu through Hide.
            _inputManager.AddInputCallback(inputLevel, InputActions.UI.Cancel, Hide);
            // The SwitchTab axis is turned into a signed direction for HandleSwitchTab.
            _inputManager.AddInputCallback(inputLevel, new ClickAxisCallback(InputActions.UI.SwitchTab, HandleSwitchTab));
            
            _selectionLayerStack.Push(_selectionLayer);

            // Adventure maps to Adventure and Battle to Battle; any other scene, or no scene
            // loader, opens on the menu tab.
            switch (_sceneLoader?.Current)
            {
                case SceneType.Adventure:
                    _currentTab = Tab.Adventure;
                    break;
                case SceneType.Battle:
                    _currentTab = Tab.Battle;
                    break;
                default:
                    _currentTab = Tab.UI;
                    break;
            }
            
            Refresh();
            
            // Assigned only after setup, so IsShowing stays false while Refresh runs.
            _showAsync = new Async();
            
            return _showAsync;
        }

        public void Hide()
        {
            if(!IsShowing)
                return;
            
            _selectionLayerStack.Pop(_selectionLayer);
            
            _inputManager.OnControlsChanged -= HandleControlsChanged;
            // Unregister is given this object rather than the two callbacks added in Show.
            _inputManager.Unregister(this);
            gameObject.SetActive(false);
            // The field is cleared before Complete. A continuation that calls Show again then
            // starts a fresh show instead of getting back the Async that was just completed.
            var async = _showAsync;
            _showAsync = null;
            async.Complete();
        }
        
        private void HandleSwitchTab(int direction)
        {
            // The tab changes by the signed direction through EnumUtility.Cycle.
            _currentTab = EnumUtility<Tab>.Cycle(_currentTab, direction);

            InputIcon iconToAnimate = null;

            // A zero direction picks no icon, so nothing animates, but the tab still refreshes
            // below.
            switch (direction)
            {
                case < 0:
                    iconToAnimate = _leftTabInputIcon;
                    break;
                case > 0:
                    iconToAnimate = _rightTabInputIcon;
                    break;
            }

            if (iconToAnimate != null)
            {
                iconToAnimate.DOKill(false);
                // Punches the scale by 0.1 for 0.3 seconds with vibrato 10 and elasticity 1. With
                // DOTween's default auto-kill, onKill also runs when the punch finishes, so the
                // scale ends at one whether the tween completes or is killed.
                iconToAnimate.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 10, 1).onKill = () => iconToAnimate.transform.localScale = Vector3.one;
            }


            // Only the labels change here; the diagram choice depends on the controller, not the
            // tab.
            RefreshCurrentTab();
        }

        private void HandleControlsChanged()
        {
            // A new controller can need a different diagram, so this does a full Refresh rather
            // than only the labels.
            Refresh();
        }
        
        private void Refresh()
        {
            _ps5PCImage.gameObject.SetActive(_platformInformation.Platform != Platform.PS5);
            _ps5ConsoleImage.gameObject.SetActive(_platformInformation.Platform == Platform.PS5);
            
            GamepadControlsEntry entryToShow;

            // The platform comes before the connected gamepad: on PS5 or Steam Deck that
            // platform's diagram is shown whatever controller is reported.
            if (_platformInformation.Platform == Platform.PS5)
            {
                entryToShow = _ps5Entry;
            }
            else if (_platformInformation.Platform == Platform.SteamDeck)
            {
                entryToShow = _steamDeckEntry;
            }
            else
            {
                // Both Xbox types share one diagram, and JoyConLeft uses the Pro Controller one.
                // Unknown gives null, and any unlisted value throws.
                entryToShow = _inputManager.CurrentGamepadType switch
                {
                    GamepadType.Unknown => null,
                    GamepadType.Xbox360Controller => _xboxEntry,
                    GamepadType.XboxOneController => _xboxEntry,
                    GamepadType.ProController => _proControllerEntry,
                    GamepadType.JoyConLeft => _proControllerEntry,
                    GamepadType.PS5Controller => _ps5Entry,
                    GamepadType.SteamDeckController => _steamDeckEntry,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            // With no diagram to show, the earlier entry, its labels and the tab title all stay as
            // they were.
            if (entryToShow == null)
                return;
            
            _currentEntry = entryToShow;
            
            // Entries are compared by reference; the chosen one is switched on after the loop.
            foreach (var entry in _entries)
            {
                if(entry == entryToShow)
                    continue;
                entry.gameObject.SetActive(false);
            }
            
            entryToShow.gameObject.SetActive(true);
            
            RefreshCurrentTab();
        }

        private void RefreshCurrentTab()
        {
            // A null or empty text hides the label instead of showing it blank, so the tabs pass
            // null for controls they do not use.
            void SetText(UITextMesh textMesh, string text)
            {
                if (string.IsNullOrEmpty(text))
                {
                    textMesh.Active = false;
                    return;
                }
                
                textMesh.Text = text;
                textMesh.Active = true;
            }
            
            // The title always follows the tab, even when the labels below are skipped.
            _tabTitleLabel.Text = _currentTab switch
            {
                Tab.Adventure => Localize("Category/Adventure"),
                Tab.Battle => Localize("Category/Battle"),
                Tab.UI => Localize("Category/Menu"),
                _ => throw new ArgumentOutOfRangeException()
            };

            // With no diagram, or in mouse-and-keyboard mode, the labels keep their earlier text.
            if (_currentEntry == null || _inputManager.CurrentInputMode == InputMode.MouseKeyboard)
                return;

            // Off console, each left-stick label gets a second line with the bug-reporter chord.
            var isConsole = PlatformMask.Console.Includes(_platformInformation.Platform);
            // The stick and d-pad tags are fetched once and reused in several labels.
            var leftStickInput = UIStringCache.GetGamepadControlTag(GamepadControl.LeftStick);
            var dpadInput = UIStringCache.GetGamepadControlTag(GamepadControl.Dpad);
            
            switch (_currentTab)
            {
                // In this tab some labels put the input tag before the action and others put the
                // action first.
                case Tab.Adventure:
                    SetText(_currentEntry.FaceButtonsLabel,
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.AdventureSouthButton)} {Localize("Common/Move")}/{Localize("Adventure/Interact")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.AdventureEastButton)} {Localize("Adventure/ReturnToWielder")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.AdventureNorthButton)} {Localize("Common/Contextual")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.AdventureWestButton)} {Localize("Adventure/Select")}/{Localize("Common/Contextual")}\n");
                    
                    SetText(_currentEntry.LeftBumperTriggerLabel, 
                        $"{Localize("Adventure/NextCommander")} {UIStringCache.GetInputActionTag(InputActions.Adventure.NextCommander)}\n" +
                        $"{Localize("Adventure/ExpandTooltip")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.ExpandTooltips)}");
                    SetText(_currentEntry.RightBumperTriggerLabel, 
                        $"{UIStringCache.GetInputActionTag(InputActions.Adventure.NextTown)} {Localize("Adventure/NextTown")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Adventure.ToggleInfoMode)} {Localize("Common/ToggleInfoMode")}");
                    SetText(_currentEntry.SelectButtonLabel, $"{UIStringCache.GetInputActionTag(InputActions.Common.EndTurn)} {Localize("Common/EndTurn")}");
                    SetText(_currentEntry.StartButtonLabel, $"{UIStringCache.GetInputActionTag(InputActions.Common.TogglePauseMenu)} {Localize("Common/TogglePause")}");
                    // Off console this yields two lines: the move-camera action with the
                    // left-stick tag, then the bug-reporter action with the left-stick tag, a "+"
                    // and the DebugShowBugReporter tag.
                    SetText(_currentEntry.LeftStickLabel, $"{Localize("Adventure/MoveCamera")} {leftStickInput}" + (!isConsole ? $"\n{Localize("Common/OpenBugReporter")} {leftStickInput}+{UIStringCache.GetInputActionTag(InputActions.Gamepad.DebugShowBugReporter)}" : ""));
                    SetText(_currentEntry.RightStickLabel, $"{UIStringCache.GetGamepadControlTag(GamepadControl.RightStick)} {Localize("Adventure/Zoom")}\n{UIStringCache.GetInputActionTag(InputActions.Camera.ResetZoom)} {Localize("Adventure/ResetZoom")}");
                    SetText(_currentEntry.DpadLabel,
                        $"{Localize("Adventure/OpenTroopHUD")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.OpenTroopHUD)}\n" +
                        $"{Localize("Adventure/SelectKingdomOverview")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.SelectKingdomHUD)}\n" +
                        $"{Localize("Adventure/SelectTownList")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.SelectTownList)}\n" +
                        $"{Localize("Adventure/SelectWielderList")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.SelectWielderList)}");
                    break;
                case Tab.Battle:
                    SetText(_currentEntry.FaceButtonsLabel,
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.CursorConfirm)} {Localize("Common/Move")}/{Localize("Battle/Attack")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.CursorCancel)} {Localize("Battle/ReturnToTroop")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.UIExtraButton2)} {Localize("Battle/Inspect")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.UIExtraButton1)} {Localize("Battle/UseAbility")}");
                    // Battle assigns nothing to the left bumper and trigger, so that label is
                    // hidden.
                    SetText(_currentEntry.LeftBumperTriggerLabel, null);
                    SetText(_currentEntry.RightBumperTriggerLabel, 
                        $"{UIStringCache.GetInputActionTag(InputActions.Adventure.ToggleInfoMode)} {Localize("Common/ToggleInfoMode")}\n" +
                        $"{UIStringCache.GetInputActionTag(InputActions.Adventure.ToggleInfoMode)}+{leftStickInput} {Localize("Battle/QuickSelect")}");
                    SetText(_currentEntry.SelectButtonLabel, $"{UIStringCache.GetInputActionTag(InputActions.Common.EndTurn)} {Localize("Common/EndTurn")}");
                    SetText(_currentEntry.StartButtonLabel, $"{UIStringCache.GetInputActionTag(InputActions.Common.TogglePauseMenu)} {Localize("Common/TogglePause")}");
                    SetText(_currentEntry.LeftStickLabel, $"{Localize("Common/Move")} {leftStickInput}" + (!isConsole ? $"\n{Localize("Common/OpenBugReporter")} {leftStickInput}+{UIStringCache.GetInputActionTag(InputActions.Gamepad.DebugShowBugReporter)}" : ""));
                    SetText(_currentEntry.RightStickLabel, $"{UIStringCache.GetGamepadControlTag(GamepadControl.RightStick)} {Localize("Battle/ScrollBattleLog")}\n");
                    SetText(_currentEntry.DpadLabel,
                        $"{Localize("Battle/SelectDefendingWielder")}/{Localize("Battle/SelectSpells")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.SelectKingdomHUD)}\n" +
                        $"{Localize("Battle/SelectBattleQueue")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.SelectTownList)}\n" +
                        $"{Localize("Battle/SelectAttackingWielder")}/{Localize("Battle/SelectSpells")} {UIStringCache.GetInputActionTag(InputActions.Gamepad.SelectWielderList)}");
                    break;
                // The menu tab hides the select, start and d-pad labels; d-pad navigation appears
                // in the left-stick label instead.
                case Tab.UI:
                    SetText(_currentEntry.FaceButtonsLabel, $"{UIStringCache.GetInputActionTag(InputActions.UI.Confirm)} {Localize("Menu/Confirm")}\n" +
                                                            $"{UIStringCache.GetInputActionTag(InputActions.UI.Cancel)} {Localize("Menu/Cancel")}/{Localize("Menu/ExitMenu")}\n" +
                                                            $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.UIExtraButton2)} {Localize("Common/Contextual")}\n" +
                                                            $"{UIStringCache.GetInputActionTag(InputActions.Gamepad.UIExtraButton1)} {Localize("Common/Contextual")}");
                    // The bumper labels reuse the adventure NextCommander and NextTown tags but
                    // describe them as switching tabs.
                    SetText(_currentEntry.LeftBumperTriggerLabel, $"{UIStringCache.GetInputActionTag(InputActions.Adventure.NextCommander)} {Localize("Menu/SwitchTab")}");
                    SetText(_currentEntry.RightBumperTriggerLabel, $"{UIStringCache.GetInputActionTag(InputActions.Adventure.NextTown)} {Localize("Menu/SwitchTab")}");
                    SetText(_currentEntry.SelectButtonLabel, null);
                    SetText(_currentEntry.StartButtonLabel, null);
                    SetText(_currentEntry.LeftStickLabel, $"{Localize("Menu/Navigate")} {leftStickInput}/{dpadInput}" + (!isConsole ? $"\n{Localize("Common/OpenBugReporter")} {leftStickInput}+{UIStringCache.GetInputActionTag(InputActions.Gamepad.DebugShowBugReporter)}" : ""));
                    SetText(_currentEntry.RightStickLabel, $"{UIStringCache.GetGamepadControlTag(GamepadControl.RightStick)} {Localize("Menu/Scroll")}\n");
                    SetText(_currentEntry.DpadLabel, null);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A key such as "Category/Battle" is looked up as
        /// "GamepadControls/Category/Battle.Gamepad".
        /// </summary>
        private string Localize(string key) => _localization.GetText($"GamepadControls/{key}.Gamepad");
    }
}
