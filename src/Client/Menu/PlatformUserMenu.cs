/*
 * Pop-up context menu of actions on another player: set team name, mute or unmute, block or
 * unblock, view profile, and report. Show first asks CanPerformAnyAction and opens only if at
 * least one action applies. It then stores the target user and team, rebuilds one
 * PlatformUserButtonEntry per allowed action, pushes its selection layer and binds Cancel to Hide.
 * A click runs the chosen action asynchronously with a token from _ctsOnHide and then hides the
 * menu. Hide cancels that token, so awaited popups and profile views receive cancellation when the
 * menu closes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class PlatformUserMenu : MonoBehaviour
    {
        [SerializeField] private GameObject _container;
        /// <summary>
        /// Button shown together with the menu, whose click closes it; Show activates it and Hide
        /// deactivates it.
        /// </summary>
        [SerializeField] private UIButton _uiBlocker;

        /// <summary>
        /// Prefab that SetupButtons clones once per allowed action.
        /// </summary>
        [FormerlySerializedAs("_userButtonentry")] 
        [SerializeField] private PlatformUserButtonEntry userButtonEntry;
        [SerializeField] private UISelectionLayer _selectionLayer;

        [SerializeField] private float posYOffset;
        [SerializeField] private float posXOffset;

        [Inject] private ISoundManager _soundManager;
        [Inject] private IInputManager _inputManager;
        [Inject] private IUISelectionLayerStack _selectionLayerStack;
        [Inject] private IUserRelationshipManager _relationshipManager;
        [Inject] private ISystemPopups _systemPopups;
        [Inject] private ILocalizationHandler _localization;
        [Inject] private ReportPlayerPopup _reportPlayerPopup;

        /// <summary>
        /// Optional binding; when it is null, SetName is never offered.
        /// </summary>
        [InjectOptional] private ICommonLobbyFacade _lobbyFacade;
        [Inject] private IPlatformNameManager _platformNameManager;

        private bool _isOpen;
        private InputLevel _inputLevel;
        private List<PlatformUserButtonEntry> _userButtons = new();

        /// <summary>
        /// Target of the currently open menu, set in Show and read by the click handlers. _teamID
        /// is -1 when no team state was given.
        /// </summary>
        private NativeUserID _userID;
        private int _teamID;
        private ILobbyTeamState _lobbyTeamState;

        /// <summary>
        /// Created on each Show, then cancelled and cleared in Hide, so a click's pending async
        /// work is cancelled when the menu closes.
        /// </summary>
        CancellationTokenSource _ctsOnHide;

        private void Start()
        {
            // Removing the handler before adding it keeps a single subscription, even though Start
            // and OnEnable both run on first activation.
            _uiBlocker.OnClicked -= Hide;
            _uiBlocker.OnClicked += Hide;
        }

        private void OnEnable()
        {
            _uiBlocker.OnClicked -= Hide;
            _uiBlocker.OnClicked += Hide;
        }

        /// <summary>
        /// Builds entries in enum order and skips types not allowed for the current target. For the
        /// Mute/Unmute and Block/Unblock pairs only one member passes the check, and its label
        /// follows the current state, so a muted user gets a single UnmuteLocally entry. Show must
        /// set _userID and _teamID first.
        /// </summary>
        private void SetupButtons()
        {
            foreach (var userButtonType in Fennelia.Utilities.EnumUtility<PlatformUserButtonType>.Values)
            {
                if (!CanPerformActionForButtonType(userButtonType, _userID, _teamID))
                {
                    continue;
                }

                string localFile;
                switch (userButtonType)
                {
                    case PlatformUserButtonType.SetName:
                        localFile = "Lobby/LobbyPlayerMenu/SetName";
                        break;
                    case PlatformUserButtonType.Mute:
                    case PlatformUserButtonType.Unmute:
                        localFile = _relationshipManager.IsMutedLocally(_userID)
                            ? "Common/PlatformUserMenu/UnmuteLocally"
                            : "Common/PlatformUserMenu/MuteLocally";
                        break;
                    case PlatformUserButtonType.Block:
                    case PlatformUserButtonType.Unblock:
                        localFile = _relationshipManager.IsBlockedLocally(_userID)
                            ? "Common/PlatformUserMenu/UnblockLocally"
                            : "Common/PlatformUserMenu/BlockLocally";
                        break;
                    case PlatformUserButtonType.ViewProfile:
                        localFile = "Common/PlatformUserMenu/ViewProfile";
                        break;
                    case PlatformUserButtonType.Report:
                        localFile = "Common/PlatformUserMenu/Report";
                        break;
                    // A button type without a case here throws, though
                    // CanPerformActionForButtonType would already have thrown for it.
                    default: throw new ArgumentOutOfRangeException();
                }

                var userButtonEntry =
                    Instantiate(this.userButtonEntry, _container.transform);
                var buttonText = _localization.GetText(localFile);
                userButtonEntry.SetUpUserEntryButton(buttonText, userButtonType);
                userButtonEntry.OnClickedType += HandleUserButtonEntryClicked;

                _userButtons.Add(userButtonEntry);
            }
        }

        /// <summary>
        /// Returns true as soon as any button type passes its check. Show uses it to avoid opening
        /// an empty menu.
        /// </summary>
        public bool CanPerformAnyAction(NativeUserID forUserID, int lobbyTeamID)
        {
            foreach (PlatformUserButtonType buttonType in Fennelia.Utilities.EnumUtility<PlatformUserButtonType>.Values)
            {
                if (CanPerformActionForButtonType(buttonType, forUserID, lobbyTeamID))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Each case returns false at its first failing condition and otherwise falls through to
        /// true. Every user-based action needs a non-null, registered user on whom the relationship
        /// manager permits that action.
        /// </summary>
        private bool CanPerformActionForButtonType(PlatformUserButtonType type, NativeUserID forUserID, int teamID)
        {
            switch (type)
            {
                case PlatformUserButtonType.SetName:
                    // The placeholder name only probes whether this team's name may be changed;
                    // the real name is asked for when the button is clicked.
                    if (_lobbyFacade == null || !_lobbyFacade.Commands.CanSetTeamName(teamID, "Some name").success)
                    {
                        return false;
                    }

                    break;

                case PlatformUserButtonType.Mute:
                case PlatformUserButtonType.Unmute:
                    if (forUserID == null)
                    {
                        return false;
                    }

                    if (!_relationshipManager.IsRegistered(forUserID))
                    {
                        return false;
                    }

                    if (!_relationshipManager.CanPerformAction(UserRelationshipManagerAction.Mute, forUserID))
                    {
                        return false;
                    }

                    // Only one of Mute and Unmute survives: a muted user rejects Mute, and an
                    // unmuted user rejects Unmute.
                    var isMutedLocally = _relationshipManager.IsMutedLocally(forUserID);
                    if (isMutedLocally && type == PlatformUserButtonType.Mute)
                    {
                        return false;
                    }

                    if (!isMutedLocally && type == PlatformUserButtonType.Unmute)
                    {
                        return false;
                    }

                    break;

                case PlatformUserButtonType.Block:
                case PlatformUserButtonType.Unblock:
                    if (forUserID == null)
                    {
                        return false;
                    }

                    if (!_relationshipManager.IsRegistered(forUserID))
                    {
                        return false;
                    }

                    if (!_relationshipManager.CanPerformAction(UserRelationshipManagerAction.Block, forUserID))
                    {
                        return false;
                    }

                    // Same pairing as mute, with the current block state ruling out one of Block
                    // and Unblock.
                    var isBlockedLocally = _relationshipManager.IsBlockedLocally(forUserID);
                    if (isBlockedLocally && type == PlatformUserButtonType.Block)
                    {
                        return false;
                    }

                    if (!isBlockedLocally && type == PlatformUserButtonType.Unblock)
                    {
                        return false;
                    }

                    break;

                case PlatformUserButtonType.ViewProfile:
                    if (forUserID == null)
                    {
                        return false;
                    }

                    if (!_relationshipManager.IsRegistered(forUserID))
                    {
                        return false;
                    }

                    if (!_relationshipManager.CanPerformAction(UserRelationshipManagerAction.ViewProfile, forUserID))
                    {
                        return false;
                    }

                    break;

                case PlatformUserButtonType.Report:
                    if (forUserID == null)
                    {
                        return false;
                    }

                    if (!_relationshipManager.IsRegistered(forUserID))
                    {
                        return false;
                    }

                    if (!_relationshipManager.CanPerformAction(UserRelationshipManagerAction.Report, forUserID))
                    {
                        return false;
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        /// <summary>
        /// If no action applies, this does nothing and keeps the previous target; a null
        /// lobbyTeamState maps to team -1. Otherwise it replaces any earlier entries, plays the
        /// open sound, selects the first entry and registers Cancel at the given input level so
        /// that it closes the menu.
        /// </summary>
        public void Show(Vector3 worldPosition, NativeUserID userID, ILobbyTeamState lobbyTeamState,
            InputLevel level = InputLevel.Highest)
        {
            _inputLevel = level;
            var teamID = lobbyTeamState?.Id ?? -1;
            
            if(!CanPerformAnyAction(userID, teamID))
            {
                return;
            }
            
            _userID = userID;
            _teamID = teamID;
            _lobbyTeamState = lobbyTeamState;
            // A fresh source for each opening, shared by all clicks made during it and cancelled
            // by Hide.
            _ctsOnHide = new CancellationTokenSource();
            
            _container.transform.position =
                new Vector3(worldPosition.x, worldPosition.y, worldPosition.z);

            // Open it
            _isOpen = true;
            // Clear must run before SetupButtons so that entries from an earlier opening are
            // unsubscribed and destroyed rather than duplicated.
            Clear();
            SetupButtons();
            _container.SetActive(true);
            _uiBlocker.gameObject.SetActive(true);
            _soundManager.PostEvent("Common_DefaultPopupOpen");

            if (_userButtons.Count > 0)
            {
                // Selection starts on the first built entry.
                _selectionLayer.DefaultSelectable = _userButtons[0].Button.GetSelectable();
            }

            _selectionLayerStack.Push(_selectionLayer);
            _inputManager.AddInputCallback(level, InputActions.UI.Cancel, Hide);
        }

        /// <summary>
        /// Runs the action fire-and-forget with this opening's cancellation token, then hides the
        /// menu once the action completes.
        /// </summary>
        private void HandleUserButtonEntryClicked(PlatformUserButtonType userButtonType)
        {
            HandleClickedAsync(_ctsOnHide.Token).Forget();

            async UniTask HandleClickedAsync(CancellationToken cancellationToken = default)
            {
                try
                {
                    switch (userButtonType)
                    {
                        case PlatformUserButtonType.SetName:

                            // Pre-fills the dialog with the team's current name and awaits the
                            // answer; cancelling the token abandons the wait.
                            var response = await _systemPopups.AskForInput(
                                _localization.GetText("Lobby/LobbyPlayerMenu/SetName"),
                                string.Empty,
                                _localization.GetText("Common/Confirm"),
                                _localization.GetText("Common/Cancel"),
                                _platformNameManager.GetName(_lobbyTeamState),
                                InputFieldContentType.FileName,
                                _inputLevel).ToUniTask(cancellationToken: cancellationToken);
                            
                            if (response.Success)
                            {
                                // Slashes become spaces before the name is sent, so "Red/Blue" is
                                // set as "Red Blue".
                                response.Message = response.Message.Replace("/", " ");
                                _lobbyFacade.Commands.SetTeamName(_teamID, response.Message);
                            }

                            break;
                        case PlatformUserButtonType.Mute:
                            _relationshipManager.SetMutedLocally(_userID, true);

                            break;
                        case PlatformUserButtonType.Unmute:
                            _relationshipManager.SetMutedLocally(_userID, false);

                            break;
                        case PlatformUserButtonType.Block:
                            _relationshipManager.SetBlockedLocally(_userID, true);

                            break;
                        case PlatformUserButtonType.Unblock:
                            _relationshipManager.SetBlockedLocally(_userID, false);

                            break;
                        case PlatformUserButtonType.ViewProfile:
                            await _relationshipManager.ViewProfile(_userID, cancellationToken);

                            break;
                        case PlatformUserButtonType.Report:
                            // The report popup is not awaited, so the menu hides right away
                            // instead of waiting for the report.
                            _reportPlayerPopup.Show(_userID, _inputLevel).Forget();

                            break;
                        default: break;
                    }

                    // Skipped when an exception is thrown, so on a full database the menu stays
                    // open behind the error message.
                    Hide();
                }
                catch (DatabaseFullException)
                {
                    // A full local database is reported in a message popup rather than propagated.
                    await _systemPopups
                        .ShowMessage(null, _localization.GetText("Common/PlatformUserMenu/LocalDatabaseFullError"), _localization.GetText("Common/Ok")).ToUniTask(cancellationToken: cancellationToken);
                }
            }
        }

        /// <summary>
        /// Unsubscribes each entry before destroying it, then starts a new list.
        /// </summary>
        private void Clear()
        {
            foreach (var button in _userButtons)
            {
                button.OnClickedType -= HandleUserButtonEntryClicked;
                Destroy(button.gameObject);
            }

            _userButtons = new List<PlatformUserButtonEntry>();
        }

        /// <summary>
        /// Undoes Show: hides the menu and blocker, pops the selection layer, unregisters this menu
        /// from the input manager and cancels any running click action's token. It is reached from
        /// the blocker, from the Cancel input and from each finished click action.
        /// </summary>
        public void Hide()
        {
            _isOpen = false;
            _container.SetActive(false);
            _uiBlocker.gameObject.SetActive(false);

            _selectionLayerStack.Pop(_selectionLayer);
            _inputManager.Unregister(this);

            _ctsOnHide?.Cancel();
            _ctsOnHide = null;
        }

        /// <summary>
        /// Unsubscribes on disable; OnEnable subscribes again when the menu is re-enabled.
        /// </summary>
        private void OnDisable()
        {
            _uiBlocker.OnClicked -= Hide;
        }
    }
}
