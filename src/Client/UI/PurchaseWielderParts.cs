using System;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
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

        public event Action<PurchaseWielderEntry> OnSelect;
        public event Action<PurchaseWielderEntry> OnDoubleClick;

        public ICommanderDefinition CommanderDefinition { get; private set; }
        public ICommanderState OwnedCommander { get; private set; }
        public bool IsSelected { get; private set; }

        public void SetWielder(ICommanderDefinition definition, ICommanderState ownedCommander = null)
        {
            CommanderDefinition = definition;
            OwnedCommander = ownedCommander;
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            _selectedFrame?.SetActive(selected);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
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

    // The details of the wielder chosen in the purchase menu, and its purchase button. A wielder
    // the team already owns cannot be bought again.
    public class PurchaseWielderDetails : MonoBehaviour
    {
        [SerializeField] private UIButton _purchaseButton;

        [Inject] private IClientAdventureFacade _adventureFacade;

        public event Action OnPurchase;

        public int TeamColorIndex { get; private set; }
        public int MapEntityId { get; private set; } = -1;
        public ICommanderState OwnedWielder { get; private set; }
        public ICommanderDefinition NonOwnedWielder { get; private set; }
        public bool CanPurchase => NonOwnedWielder != null && OwnedWielder == null;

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
            NonOwnedWielder = null;
            Refresh();
        }

        public void SetNonOwnedWielder(ICommanderDefinition definition)
        {
            NonOwnedWielder = definition;
            OwnedWielder = null;
            Refresh();
        }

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
            OnPurchase?.Invoke();
        }

        public void Close()
        {
            OwnedWielder = null;
            NonOwnedWielder = null;
        }

        private void Refresh()
        {
            if (_purchaseButton != null)
            {
                _purchaseButton.Interactable = CanPurchase;
            }
        }
    }
}
