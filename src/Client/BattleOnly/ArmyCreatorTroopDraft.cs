/*
 * Grid of draftable troops in the army creator, with drag-and-drop into army slots.
 * SetupDraftingTroops fills 16 draft entries for a faction and subscribes to their button-down
 * events. Pressing an entry starts a drag: it loads the troop portrait, registers this component
 * as a button poller and raises OnStartDrag. While dragging, Update moves the portrait with the
 * pointer. On left mouse release it ends the drag and puts the troop into whichever slot was last
 * passed to SetDropTarget, if any. SetDropTarget is the only way a target is chosen, and it is
 * called from outside this class.
 */
using System;
using DG.Tweening;
using Fennelia.Sound;
using Zenject;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common.Battle.Simulation.Troop;

namespace SongsOfConquest.Client.BattleOnly
{
    public class ArmyCreatorTroopDraft : MonoBehaviour
    {
        [SerializeField]
        private ArmyCreatorTroopDraftEntry[] _troopEntries;
        [SerializeField]
        private TroopPortraitBehavior _dragTroopImage;

        public Action OnStartDrag;
        public Action OnEndDrag;

        [Header("Dragging and dropping troops")]
        
        private bool _isDragging;
        [SerializeField]
        private Vector3 _dragOffset;

        private ArmyCreatorTroopDraftEntry _dragEntry;
        /// <summary>
        /// Slot that receives the troop on release; it is cleared after each successful drop.
        /// </summary>
        private ArmyCreatorTroopEntry _dropTarget;
        
        private TroopReference _dragTroopRef;
        
        [Inject]
        private IInputManager _inputManager;        
        [Inject]
        private ITroopLookup _troopLookup;
        [Inject]
        private ISoundManager _soundManager;
        [Inject]
        private IFactionLookup _factionLookup;
        [Inject]
        private IMenuIconFactory _menuIconFactory;
        [Inject]
        private ILocalizationHandler _localizationHandler;
        [Inject]
        private IBacteriaLookup  _bacteriaLookup;
        [Inject]
        private ITroopAbilityManifest _abilityManifest;

        private void Start()
        {
            // Placeholder reference until an entry is pressed; the drag image stays hidden until a
            // drag starts.
            _dragTroopRef = new TroopReference(0, 0, TroopUpgradeType.Warrior);
            _dragTroopImage.gameObject.SetActive(false);
        }

        public void SetupDraftingTroops(int factionIndex)
        {
            // Default mapping: entries 0-7 are the Warrior tier of troops 0-7 and entries 8-15 are
            // the Veteran tier of the same troops, so entry 10 is troop 2 as Veteran.
            if(factionIndex != 4)
            {
                for (int i = 0; i < 16; i++)
                {
                    ArmyCreatorTroopDraftEntry entry = _troopEntries[i];
                    int troopIndex = i < 8 ? i : i - 8;

                    entry.Setup(factionIndex, troopIndex, i < 8 ? TroopUpgradeType.Warrior : TroopUpgradeType.Veteran, _troopLookup, _factionLookup, _menuIconFactory, _localizationHandler, _bacteriaLookup, _abilityManifest);

                    entry.OnButtonDown += HandleTroopDraftEntryButtonDown;
                }
            }
            else
            {
                // Faction index 4 uses its own mapping. Entries 5 and 6 swap to troops 6 and 5,
                // entries 13 and 14 become troops 6 and 7 as Veteran, and entry 15 is troop 7 at
                // Champion tier instead of Veteran.
                for (int i = 0; i < 16; i++)
                {
                    ArmyCreatorTroopDraftEntry entry = _troopEntries[i];
                    int troopIndex = i < 8 ? i : i - 8;

                    if (i == 5)
                    {
                        troopIndex = 6;
                    }

                    if (i == 6)
                    {
                        troopIndex = 5;
                    }

                    if (i == 13)
                    {
                        troopIndex = 6;
                    }

                    if (i == 14)
                    {
                        troopIndex = 7;
                    }
                    
                    if (i == 15)
                    {
                        troopIndex = 7;
                    }

                    if(i != 15)
                    {
                        entry.Setup(factionIndex, troopIndex, i < 8 ? TroopUpgradeType.Warrior : TroopUpgradeType.Veteran, _troopLookup, _factionLookup, _menuIconFactory, _localizationHandler, _bacteriaLookup, _abilityManifest);
                    }
                    else
                    {
                        entry.Setup(factionIndex, troopIndex, TroopUpgradeType.Champion, _troopLookup, _factionLookup, _menuIconFactory, _localizationHandler, _bacteriaLookup, _abilityManifest);
                    }

                    entry.OnButtonDown += HandleTroopDraftEntryButtonDown;
                }
            }
        }

        private void HandleTroopDraftEntryButtonDown(TroopReference troopReference)
        {
            _dragTroopRef = troopReference;
            BeginDrag();
        }

        private void BeginDrag()
        {
            _soundManager.PostEvent("Adventure_HUDBeginDragTroop");
            OnStartDrag.SafeInvoke();
            
            // Registering as a poller lets Update ask the input manager about mouse-button release
            // at GlobalPopup level; StopDrag unregisters it.
            _inputManager.RegisterAsButtonPoller(this, InputLevel.GlobalPopup);
            _isDragging = true;
            // The portrait loads asynchronously and is shown only once loaded, shrinking from
            // scale 2 to 1.5 over 0.24 seconds.
            _dragTroopImage.LoadTroop(_troopLookup, _dragTroopRef, TroopReplacementMaterialType.AlwaysBase).Wait(o =>
            {
                _dragTroopImage.gameObject.SetActive(true);
                _dragTroopImage.transform.localScale = new Vector3(2f, 2f, 2f);
                _dragTroopImage.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.24f);
            });
        }

        private void StopDrag()
        {
            OnEndDrag.SafeInvoke();
            
            _isDragging = false;
            _inputManager.Unregister(this);
            _dragTroopImage.gameObject.SetActive(false);
        }

        public void SetDropTarget(ArmyCreatorTroopEntry target)
        {
            _dropTarget = target;
        }

        /// <summary>
        /// Clears every entry and resets the dragging flag so Update stops following the pointer.
        /// </summary>
        public void ClearAllTroops()
        {
            _isDragging = false;
            foreach (ArmyCreatorTroopDraftEntry entry in _troopEntries)
            {
                entry.Clear();
            }
        }

        private void Update()
        {
            if (_isDragging == true)
            {
                _dragTroopImage.transform.position = _inputManager.Screen.Primary.Position + (Vector2)_dragOffset;

                // Release ends the drag whether or not a target is set. With a target, the troop
                // is placed there and the target is reset so a later drop outside any slot is not
                // sent to it. Without one, only the end-drag sound plays.
                if (_inputManager.IsMouseButtonUp(this, MouseButton.Left) == true)
                {
                    StopDrag();
					
                    if (_dropTarget != null)
                    {
                        _dropTarget.SetupTroop(_dragTroopRef, true);
                        _dropTarget = null;

                        _soundManager.PostEvent("Adventure_HUDMoveTroopToSlot");
                    }
                    else
                        _soundManager.PostEvent("Adventure_HUDEndDragTroop");
                }
            }
        }
    }
}
