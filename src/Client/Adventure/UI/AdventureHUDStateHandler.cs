/*
 * Controls which adventure-map HUD panels are visible by fading each panel's CanvasGroup in or
 * out. A per-element flag dictionary records which elements may be shown. Showing respects those
 * flags, hiding ignores them, and the forced variants rewrite every flag first. Facade events for
 * new turn, round data and turn queue, plus the end of scene loading, all call
 * SetHUDStateForLocalPlayer, which picks a visible set from the local team's interaction state,
 * and SetColorsAndFaction, which applies the local player's color and faction. A gamepad selection
 * in the wielder list narrows the HUD, and Dispose removes the subscriptions made in Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using JetBrains.Annotations;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class AdventureHUDStateHandler : IInitializable, IDisposable, IAdventureHUDStateHandler, IAdventureHUDStateHandlerDebugger
    {
        /// <summary>
        /// References assigned in the inspector. SetHUDElementActive maps each enum value to one of
        /// these containers and skips any that are left unassigned.
        /// </summary>
        [System.Serializable]
        public class Settings
        {
            public CanvasGroup MainCanvasGroup;
            [Header("HUD elements")]
            public GameObject SelectionHUDContainer;
            public GameObject MiniMapContainer;
            public GameObject EndTurnContainer;
            public GameObject WielderlistContainer;
            public GameObject TeamQueueContainer;
            public GameObject ObjectivesContainer;
            public GameObject TownListContainer;
            public GameObject NotificationHUDContainer;
            public GameObject KingdomOverviewContainer;
            public GameObject ResourceContainer;
            public GameObject UtilityButtons;
            public GameObject ChatButton;
            public GameObject GamepadContainer;
            public GameObject GamepadTooltipHUD;
            public GameObject GamepadCrosshair;

            [Header("Options buttons")]
            public GameObject OptionsButtonsContainer;

            [Header("Selection HUD containers")]
            public GameObject SelectedContainer;

            [Header("Handle Faction UI and Team color")]
            public FactionUIController FactionUIController;
            public TeamColorController TeamColorController;
            public TeamColorController AdventureMenuTeamColor;
            public FactionUIController AdventureMenuFaction;

            [Header("Miscellaneous")]
            public CameraZoomer CameraZoomer;
            public WielderListHUD WielderList;
        }


        /// <summary>
        /// Raised with the new IsVisible value after every ShowHUD and HideAllExcept call, even
        /// when the value did not change.
        /// </summary>
        public Action<bool> OnChangedState { get; set; }
        /// <summary>
        /// Starts true. Any HideAllExcept sets it false, even when exceptions stay shown, so during
        /// ControlUnit the HUD counts as hidden and ToggleHud will show everything allowed.
        /// </summary>
        public bool IsVisible { get; private set; } = true;

        private Settings _settings;
        private IClientAdventureFacade _facade;
        private IInputManager _inputManager;
        private IClientSettings _clientSettings;

        private readonly NetworkLocation _networkLocation;
        private readonly ISceneLoadingWaiter _sceneLoadingWaiter;
        /// <summary>
        /// True means ShowHUD may bring the element back. Only the Show/Hide element methods and
        /// the forced variants change it; plain hiding leaves it alone. The code indexes it
        /// directly, so every enum value must be a key.
        /// </summary>
        private Dictionary<AdventureHUDElement, bool> _hudElementStatus = new();
        /// <summary>
        /// The running fade per element, kept so that a new request can kill the previous fade
        /// before starting another.
        /// </summary>
        private readonly Dictionary<AdventureHUDElement, TweenerCore<float, float, FloatOptions>> _transitions = new();


        [Inject]
        public AdventureHUDStateHandler(Settings settings, IClientAdventureFacade facade, IInputManager inputManager, 
            IClientSettings clientSettings, NetworkLocation networkLocation, ISceneLoadingWaiter sceneLoadingWaiter)
        {
            _sceneLoadingWaiter = sceneLoadingWaiter;
            _networkLocation = networkLocation;
            _settings = settings;
            _facade = facade;
            _inputManager = inputManager;
            _clientSettings = clientSettings;
            
            // Seeds every enum value as allowed. Without this, the indexers in ToggleAllContainers
            // and HideAllExcept would throw KeyNotFoundException.
            _hudElementStatus = EnumUtility<AdventureHUDElement>.Values.ToDictionary(x => x, x => true);
        }

        public void Initialize()
        {
            // Fades only change CanvasGroup values and never call SetActive, so a chat button
            // switched off here stays off whatever the HUD state.
            _settings.ChatButton.SetActive(_networkLocation == NetworkLocation.Client);
            _facade.Commands.OnNewTurn += HandleNewTurn;
            _facade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
            _facade.Commands.OnTurnQueueUpdated += HandleTurnStyleUpdated;
            // Defers the first HUD and color setup until the scene loading waiter reports that
            // loading has finished.
            _sceneLoadingWaiter.Wait(HandleLoadingFinished);
            _settings.WielderList.OnGamepadSelectionActiveChanged += WielderListGamepadSelectionActiveChanged;
            // The hotkey listens at every input level when the debug setting asks for it, and
            // otherwise only during the player's turn. ToggleHud still returns early when the
            // current team is not local.
            _inputManager.AddInputCallback(_clientSettings.Debug.ToggleUIHotkeyAlwaysActive ? InputLevel.Always : InputLevel.PlayerTurn,
                InputActions.Common.ToggleHUD, ToggleHud);
        }

        
        private void HandleLoadingFinished()
        {
            SetHUDStateForLocalPlayer();
            SetColorsAndFaction();
        }

        public void Dispose()
        {
            _settings.WielderList.OnGamepadSelectionActiveChanged -= WielderListGamepadSelectionActiveChanged;
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _facade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
            _facade.Commands.OnTurnQueueUpdated -= HandleTurnStyleUpdated;
            // The hotkey callback was registered as a method of this instance and is released
            // through the input manager by passing that instance.
            _inputManager.Unregister(this);
        }
        
        /// <summary>
        /// While gamepad selection is active, only the wielder list, the selection HUD and the
        /// minimap stay, each only if its flag allows it. When selection ends, ShowHUD restores
        /// every allowed element, not the turn-specific set.
        /// </summary>
        private void WielderListGamepadSelectionActiveChanged(bool active)
        {
            if (active)
            {
                HideAllExcept(AdventureHUDElement.WielderList, AdventureHUDElement.SelectionHUD, AdventureHUDElement.MiniMap);
                return;
            }
            ShowHUD();
        }
        
        private void HandleTurnStyleUpdated(OnTurnQueueUpdatedPayload a)
        {
            SetHUDStateForLocalPlayer();
            SetColorsAndFaction();
        }
        

        /// <summary>
        /// Re-evaluates the HUD only for a mapping that belongs to the local team in control while
        /// that team is out of battle. Several matching mappings re-run the update once each.
        /// </summary>
        private void HandleRoundDataUpdated(OnRoundDataUpdated payload)
        {
            foreach (var mapping in payload.Mappings)
            {
                var turnData = _facade.Teams.GetTurnData(mapping.TeamId);
                if (_facade.Teams.LocalTeamInControlId == mapping.TeamId && !turnData.IsCurrentlyInBattle)
                {
                    SetHUDStateForLocalPlayer();
                    SetColorsAndFaction();
                }
            }
        }

        /// <summary>
        /// Clears every flag, so later ShowHUD calls show nothing until ShowHUDForced or
        /// ShowHUDElement sets the flags again. It iterates a snapshot of the keys while writing
        /// into the dictionary.
        /// </summary>
        public void HideHUDForced()
        {
            foreach (AdventureHUDElement x in _hudElementStatus.Keys.ToArray())
            {
                _hudElementStatus[x] = false;
            }

            HideHUD();
        }
        /// <summary>
        /// Clears the flag as well as fading the element out, so ShowHUD keeps it hidden until
        /// ShowHUDElement or ShowHUDForced.
        /// </summary>
        public void HideHUDElement(AdventureHUDElement element)
        {
            _hudElementStatus[element] = false;
            SetHUDElementActive(element, false, false);
        }

        public void ShowHUDForced()
        {
            foreach (AdventureHUDElement x in _hudElementStatus.Keys.ToArray())
            {
                _hudElementStatus[x] = true;
            }

            ShowHUD();
        }

        /// <summary>
        /// Fades in only the elements whose flag is true. Elements that are not allowed keep
        /// whatever state they have.
        /// </summary>
        public void ShowHUD()
        {
            ToggleAllContainers(true, false);
            IsVisible = true;
            OnChangedState.SafeInvoke(IsVisible);
        }

        public void HideHUD()
        {
            HideAllExcept();
        }

        /// <summary>
        /// Fades every element out, then fades back in each listed exception whose flag is true.
        /// For example, with HideAllExcept(MiniMap) and MiniMap allowed, the minimap's fade-out is
        /// started and then immediately killed and replaced by a 0.3 s fade-in.
        /// </summary>
        public void HideAllExcept(params AdventureHUDElement[] exceptions)
        {
            ToggleAllContainers(false, false);
            foreach (AdventureHUDElement x in exceptions)
            {
                if (_hudElementStatus[x])
                {
                    SetHUDElementActive(x, true, false);
                }
            }
            IsVisible = false;
            OnChangedState.SafeInvoke(IsVisible);
        }

        /// <summary>
        /// Fades the listed elements out without touching their flags or IsVisible, and skips
        /// elements whose flag is already false.
        /// </summary>
        public void HideHUDElements(params AdventureHUDElement[] objectsToHide)
        {
            foreach (AdventureHUDElement x in objectsToHide)
            {
                if (_hudElementStatus[x])
                {
                    SetHUDElementActive(x, false, false);
                }
            }
        }

        /// <summary>
        /// Decides only from IsVisible, so after a partial HideAllExcept a toggle shows every
        /// allowed element.
        /// </summary>
        public void ToggleHud()
        {
            if (!_facade.Teams.IsCurrentLocal) return;
            
            if (IsVisible)
                HideHUD();
            else
                ShowHUD();
        }
        
        public void ShowHUDElement(AdventureHUDElement element)
        {
            _hudElementStatus[element] = true;
            SetHUDElementActive(element, true, false);
        }

        /// <summary>
        /// Hiding covers every element whatever its flag. Showing covers only elements whose flag
        /// is true.
        /// </summary>
        private void ToggleAllContainers(bool show, bool instant)
        {
            foreach (AdventureHUDElement x in EnumUtility<AdventureHUDElement>.Values)
            {
                if (!show || _hudElementStatus[x])
                {
                    SetHUDElementActive(x, show, instant);
                }
            }
        }
        
        private void HandleNewTurn(OnNewTurnPayload a)
        {
            SetHUDStateForLocalPlayer();
            SetColorsAndFaction();
        }

        /// <summary>
        /// Checks run in order: no local team in control hides all; a battle hides all; otherwise
        /// the interaction state picks the set. ResolveBattle keeps KingdomOverview and
        /// Notification beyond the ControlUnit set. Outside and AiControlsUnit show every allowed
        /// element.
        /// </summary>
        public void SetHUDStateForLocalPlayer()
        {
            if (_facade.Teams.LocalTeamInControl == null)
            {
                HideHUD();
                return;
            }

            var interactionState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControlId);

            var turnData = _facade.Teams.GetTurnData(_facade.Teams.LocalTeamInControlId);
            if (turnData.IsCurrentlyInBattle)
            {
                HideHUD();
                return;
            }

            switch (interactionState)
            {
                case TeamInteractionState.ControlUnit:
                    HideAllExcept(
                        AdventureHUDElement.TeamQueue, 
                        AdventureHUDElement.EndTurn, 
                        AdventureHUDElement.MiniMap,
                        AdventureHUDElement.OptionButtons,
                        AdventureHUDElement.ChatButton,
                        AdventureHUDElement.ResourceHUD,
                        AdventureHUDElement.TownList, 
                        AdventureHUDElement.GamepadCrosshair,
                        AdventureHUDElement.UtilityButtons,
                        AdventureHUDElement.Objectives);
                    break;
                case TeamInteractionState.ResolveBattle:
                    HideAllExcept(
                        AdventureHUDElement.TeamQueue,
                        AdventureHUDElement.EndTurn,
                        AdventureHUDElement.MiniMap,
                        AdventureHUDElement.OptionButtons,
                        AdventureHUDElement.ChatButton,
                        AdventureHUDElement.ResourceHUD,
                        AdventureHUDElement.KingdomOverview,
                        AdventureHUDElement.TownList,
                        AdventureHUDElement.UtilityButtons,
                        AdventureHUDElement.GamepadCrosshair,
                        AdventureHUDElement.Notification, 
                        AdventureHUDElement.Objectives);
                    break;
                case TeamInteractionState.Outside:
                case TeamInteractionState.AiControlsUnit:
                    ShowHUD();
                    break;
                default:
                    // Any interaction state without a case here throws, including new enum values.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Applies colors only for a local team in AiMode.Player. With no team or an AI team, the
        /// previous faction and colors stay.
        /// </summary>
        private void SetColorsAndFaction()
        {
            var localTeam = _facade.Teams.LocalTeamInControl;
            if (localTeam is { AiMode: AiMode.Player })
            {
                _settings.FactionUIController.SetFaction(localTeam.FactionIndex);
                _settings.TeamColorController.Color = localTeam.Color;
                _settings.AdventureMenuTeamColor.Color = localTeam.Color;
                _settings.AdventureMenuFaction.SetFaction(localTeam.FactionIndex);
            }
        }

        /// <summary>
        /// An element with no case, or with an unassigned container, leaves hudObject null and is
        /// ignored.
        /// </summary>
        private void SetHUDElementActive(AdventureHUDElement element, bool isActive, bool instant)
        {
            GameObject hudObject = null;
            switch (element)
            {
                case AdventureHUDElement.SelectionHUD:
                    hudObject = _settings.SelectionHUDContainer;
                    break;
                case AdventureHUDElement.MiniMap:
                    hudObject = _settings.MiniMapContainer;
                    break;
                case AdventureHUDElement.EndTurn:
                    hudObject = _settings.EndTurnContainer;
                    break;
                case AdventureHUDElement.WielderList:
                    hudObject = _settings.WielderlistContainer;
                    break;
                case AdventureHUDElement.TeamQueue:
                    hudObject = _settings.TeamQueueContainer;
                    break;
                case AdventureHUDElement.Objectives:
                    hudObject = _settings.ObjectivesContainer;
                    break;
                case AdventureHUDElement.TownList:
                    hudObject = _settings.TownListContainer;
                    break;
                case AdventureHUDElement.Notification:
                    hudObject = _settings.NotificationHUDContainer;
                    break;
                case AdventureHUDElement.KingdomOverview:
                    hudObject = _settings.KingdomOverviewContainer;
                    break;
                case AdventureHUDElement.OptionButtons:
                    hudObject = _settings.OptionsButtonsContainer;
                    break;
                case AdventureHUDElement.ResourceHUD:
                    hudObject = _settings.ResourceContainer;
                    break;
                case AdventureHUDElement.UtilityButtons:
                    hudObject = _settings.UtilityButtons;
                    break;
                case AdventureHUDElement.ChatButton:
                    hudObject = _settings.ChatButton;
                    break;
                case AdventureHUDElement.GamepadHUD:
                    hudObject = _settings.GamepadContainer;
                    break;
                case AdventureHUDElement.GamepadTooltip:
                    hudObject = _settings.GamepadTooltipHUD;
                    break;
                case AdventureHUDElement.GamepadCrosshair:
                    hudObject = _settings.GamepadCrosshair;
                    break;
            }

            if (hudObject != null)
            {
                SetHudObjectState(element, hudObject, isActive, instant);
            }
        }

        /// <summary>
        /// Adds a CanvasGroup if the object has none. Any fade already running on the element is
        /// killed, so the latest request wins. An instant change applies the final state at once.
        /// Otherwise the fade takes 0.3 s in or 0.13 s out, and interactable and raycast blocking
        /// switch at the start, so a panel fading out stops taking clicks immediately.
        /// </summary>
        private void SetHudObjectState(AdventureHUDElement element, GameObject gameObject, bool show, bool instant)
        {
            var canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            canvasGroup.DOKill();
            if (_transitions.ContainsKey(element))
            {
                // Removing the entry here is required, because the Add below throws if the element
                // already has an entry.
                _transitions[element].Kill();
                _transitions.Remove(element);
            }

            if (instant)
            {
                canvasGroup.alpha = show ? 1 : 0;
                canvasGroup.interactable = show;
                canvasGroup.blocksRaycasts = show;
                return;
            }

            TweenerCore<float, float, FloatOptions> transition = canvasGroup.DOFade(show ? 1 : 0, show ? 0.3f : 0.13f).SetEase(Ease.InQuart);
            
            _transitions.Add(element, transition);
            canvasGroup.interactable = show;
            canvasGroup.blocksRaycasts = show;

            // A killed tween does not run this callback by default, which is why the entry for an
            // interrupted fade is removed above instead.
            transition.OnComplete(() =>
            {
                _transitions.Remove(element);
                canvasGroup.interactable = show;
                canvasGroup.blocksRaycasts = show;
            });
        }
    }
}
