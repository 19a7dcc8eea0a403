/*
 * Drives one slot in the artifact market list: it shows an artifact's icon, power-level colour and
 * tooltip details, or an empty disabled slot. It forwards its button's click and hover events, and
 * gamepad selection changes, to whoever subscribes to its public actions. An owning menu fills the
 * slot with SetArtifact or SetEmpty, toggles the marker with SetSelected, and calls Clear to drop
 * the tooltip details.
 */
using ICommanderState = SongsOfConquest.Common.Gamestate.ICommanderState;
using System;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu
{
    public class ArtifactMarketEntry : MonoBehaviour, ISelectHandler, IDeselectHandler, IUISelectableHolder
    {
        [SerializeField] private UIButton _button;
        [SerializeField] private Image _icon;
        [SerializeField] private GameObject _selectionMarker;
        [SerializeField] private GameObject _buybackIcon;
        [SerializeField] private Image _powerLevelImage;

        [Inject] private IArtifactLookup _artifactLookup;
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IPlatformNameManager _platformNameManager;
        
        /// <summary>
        /// Listeners receive this entry, so one handler can serve every slot in the market.
        /// </summary>
        public Action<ArtifactMarketEntry> OnClicked;
        public Action<ArtifactMarketEntry, bool> OnSelected;
        public Action<ArtifactMarketEntry> OnHoverEnter;
        public Action<ArtifactMarketEntry> OnHoverExit;
        
        /// <summary>
        /// Null after SetEmpty and before the first SetArtifact, which marks the slot as empty.
        /// </summary>
        public IArtifactState ArtifactState { get; private set; }

        /// <summary>
        /// Exposes the button as the transform used for UI selection and for the integrated tooltip
        /// reset in Clear.
        /// </summary>
        public UITransform SelectionTransform => _button;

        /// <summary>
        /// Subscriptions made here are removed in OnDestroy, so the button stops calling into a
        /// destroyed entry.
        /// </summary>
        private void Awake()
        {
            _button.OnClicked += HandleButtonClicked;
            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;
        }

        private void OnDestroy()
        {
            _button.OnClicked -= HandleButtonClicked;
            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;
        }

        private void HandleHoverExit(IUIButton obj)
        {
            OnHoverExit.SafeInvoke(this);
        }

        private void HandleHoverEnter(IUIButton obj)
        {
            OnHoverEnter.SafeInvoke(this);
        }

        void HandleButtonClicked()
        {
            OnClicked.SafeInvoke(this);
        }

        /// <summary>
        /// Shows the artifact and rebuilds its tooltip details. Passing a buyer turns the tooltip
        /// into a purchase view priced for that commander; without one, no cost is shown.
        /// </summary>
        public void SetArtifact(IArtifactState artifactState, ICommanderState buyer = null)
        {
            ArtifactState = artifactState;
            
            _icon.gameObject.SetActive(true);
            _powerLevelImage.gameObject.SetActive(true);
            
            _button.gameObject.SetActive(true);
            _button.Interactable = true;

            var type = artifactState.Type;
            
            _icon.sprite = _artifactLookup.GetIcon(type);
            _powerLevelImage.color= _artifactLookup.GetPowerLevelColor(type);
            // The details object is changed below before being handed to the button, so the extra
            // fields apply only to this slot's tooltip.
            var details = _artifactLookup.GetDetails(type, null);
            
            // A seller id of -1 leaves TeamName unset. Any other id is looked up in the teams and
            // shown by its platform name.
            if (artifactState.MarketSellerTeamId != -1)
            {
                details.TeamName = _platformNameManager.GetName(_adventureFacade.Teams.Get(artifactState.MarketSellerTeamId));
            }

            if (buyer != null)
            {
                details.ShownInArtifactMarket = true;
                details.IsPurchase = true;
                details.Cost = _adventureFacade.Artifacts.GetArtifactMarketBuyCost(artifactState, buyer);
            }

            _button.SetDetails(details);
            
            // Selection is reset on each refill, so an owner must call SetSelected again to
            // re-mark a slot.
            _selectionMarker.SetActive(false);
            // The buyback icon shows only when the seller is the local team in control, for
            // example when seller id 2 equals local id 2.
            _buybackIcon.SetActive(artifactState.MarketSellerTeamId == _adventureFacade.Teams.LocalTeamInControlId);
        }

        /// <summary>
        /// The button stays visible but cannot be clicked, keeping the slot's place in the grid.
        /// The details and the selection marker are left as they were.
        /// </summary>
        public void SetEmpty()
        {
            ArtifactState = null;
            
            _icon.gameObject.SetActive(false);
            _powerLevelImage.gameObject.SetActive(false);
            
            _button.gameObject.SetActive(true);
            _button.Interactable = false;
            
            _buybackIcon.SetActive(false);
        }

        /// <summary>
        /// Drops both the button's details and the integrated tooltip, and hides the marker.
        /// ArtifactState and the icons are left untouched.
        /// </summary>
        public void Clear()
        {
            _button.SetDetails(null);
            SelectionTransform.IntegrateTooltip = null;
            _selectionMarker.SetActive(false);
        }

        public void SetSelected(bool isSelected)
        {
            _selectionMarker.SetActive(isSelected);
        }

        public Selectable GetSelectable()
        {
            return _button.GetSelectable();
        }

        /// <summary>
        /// Fires only in gamepad mode, so mouse focus changes do not raise OnSelected; mouse users
        /// are reported through the hover actions instead.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (InputManagerStaticAccessUnsafe.Current.CurrentInputMode == InputMode.Gamepad)
            {
                OnSelected?.Invoke(this, true);
            }
        }

        /// <summary>
        /// Mirrors OnSelect with false, so a gamepad listener sees each slot both gain and lose
        /// selection.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            if (InputManagerStaticAccessUnsafe.Current.CurrentInputMode == InputMode.Gamepad)
            {
                OnSelected?.Invoke(this, false);
            }
        }
    }
}
