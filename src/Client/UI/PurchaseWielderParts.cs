/*
 * Builds the wielder purchase menu from two parts: each PurchaseWielderEntry shows one wielder's
 * localized name and reports single and double clicks, and PurchaseWielderDetails shows the chosen
 * wielder's description, the commander cost and a purchase button. A wielder reaches the details
 * either as an owned commander or as a definition, never both, and each such change refreshes the
 * texts and the button. Purchases go through the adventure facade's commands for the map entity
 * set with SetMapEntity.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    // One wielder of the purchase list: a definition, and the team's commander if it owns one.
    public class PurchaseWielderEntry : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private GameObject _selectedFrame;

        [Inject] private ILocalizationHandler _localizationHandler;

        public event Action<PurchaseWielderEntry> OnSelect;
        public event Action<PurchaseWielderEntry> OnDoubleClick;

        public ICommanderDefinition CommanderDefinition { get; private set; }
        public ICommanderState OwnedCommander { get; private set; }
        public bool IsSelected { get; private set; }

        /// <summary>
        /// A null ownedCommander marks the wielder as not owned by the team; the name always comes
        /// from the definition's name key.
        /// </summary>
        public void SetWielder(ICommanderDefinition definition, ICommanderState ownedCommander = null)
        {
            CommanderDefinition = definition;
            OwnedCommander = ownedCommander;
            _nameText.Text = _localizationHandler.GetText(definition.NameKey);
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            _selectedFrame?.SetActive(selected);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A double click reports only OnDoubleClick for its second click; its first click,
            // with a count of 1, has already raised OnSelect.
            if (eventData.clickCount >= 2)
            {
                OnDoubleClick?.Invoke(this);
            }
            else
            {
                OnSelect?.Invoke(this);
            }
        }
    }

    // The details of the wielder chosen in the purchase menu (name, description, price), and its purchase button. A wielder
    // the team already owns cannot be bought again, nor one that the game refuses (taken, no room, too little gold).
    public class PurchaseWielderDetails : MonoBehaviour
    {
        [SerializeField] private UITextMesh _descriptionText;
        [SerializeField] private UITextMesh _costText;
        [SerializeField] private UIButton _purchaseButton;

        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IWielderLookup _wielderLookup;
        [Inject] private ILocalizationHandler _localizationHandler;

        public event Action OnPurchase;

        public int TeamColorIndex { get; private set; }
        public int MapEntityId { get; private set; } = -1;
        public ICommanderState OwnedWielder { get; private set; }
        public ICommanderDefinition NonOwnedWielder { get; private set; }
        /// <summary>
        /// Needs a non-owned definition, no owned commander, and the facade's purchase check to
        /// succeed for this map entity; it is evaluated anew on each read.
        /// </summary>
        public bool CanPurchase => NonOwnedWielder != null && OwnedWielder == null && _adventureFacade.Commands.CanPurchaseCommander(MapEntityId, NonOwnedWielder.GetReference()).success;

        private void Awake()
        {
            if (_purchaseButton != null)
            {
                _purchaseButton.OnClicked += TryPurchase;
            }
        }

        public void SetTeamColorIndex(int teamColorIndex)
        {
            TeamColorIndex = teamColorIndex;
        }

        public void SetMapEntity(int mapEntityId)
        {
            MapEntityId = mapEntityId;
        }

        public void SetOwnedWielder(ICommanderState commander)
        {
            OwnedWielder = commander;
            // Setting one kind of wielder clears the other, keeping at most one of them set.
            NonOwnedWielder = null;
            Refresh();
        }

        public void SetNonOwnedWielder(ICommanderDefinition definition)
        {
            NonOwnedWielder = definition;
            OwnedWielder = null;
            Refresh();
        }

        /// <summary>
        /// The button's Interactable only changes in Refresh, so the purchase check is run again at
        /// click time.
        /// </summary>
        public void TryPurchase()
        {
            if (CanPurchase)
            {
                HandlePurchase();
            }
        }

        public void HandlePurchase()
        {
            if (CanPurchase)
            {
                _adventureFacade.Commands.PurchaseCommander(MapEntityId, NonOwnedWielder.GetReference());
            }
            // Raised whenever HandlePurchase runs, whether or not a purchase command was issued.
            OnPurchase?.Invoke();
        }

        public void Close()
        {
            OwnedWielder = null;
            NonOwnedWielder = null;
        }

        private void Refresh()
        {
            // One of the two must be set: an owned commander's definition is looked up by its
            // reference.
            ICommanderDefinition definition = NonOwnedWielder ?? _wielderLookup.Get(OwnedWielder.Reference);
            _descriptionText.Text = definition.GetTooltip(_localizationHandler, true).Text;
            // The cost is the facade's general commander cost rather than one read from the
            // wielder, each entry localized and joined with spaces.
            _costText.Text = string.Join(" ", _adventureFacade.Commands.CommanderCost.CostEntries.Select(x => new Resource(x.Type, x.Amount).ToLocalizedString(_localizationHandler)));
            if (_purchaseButton != null)
            {
                _purchaseButton.Interactable = CanPurchase;
            }
        }
    }
}
