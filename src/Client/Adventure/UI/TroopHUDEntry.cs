/*
 * A troop HUD slot shows a troop stack, a garrison troop reference, an empty unlocked slot or a
 * locked one, and turns pointer input into events for its owner: a left press, a right click and
 * hover. Dragging is shared with TroopHUDEntryMovable: BeginDrag links the source entry to the
 * movable through CarriedBy, a drop on another entry reaches that movable through the dragged
 * object and asks the server to merge or swap, and the end of the drag unlinks them. Each entry
 * records its parent id, parent type and formation index, which a drop sends as the destination.
 * TroopPortraitBehavior loads and mirrors the sprite shown in a slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    // One troop slot of a troop HUD: locked, empty, or holding a troop stack of a parent.
    public class TroopHUDEntry : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private Selectable _selectable;
        [SerializeField] private UITextMesh _amountText;
        [SerializeField] private TroopPortraitBehavior _portrait;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private GameObject _upgradeButton;

        [Inject] private IFactionLookup _factionLookup;

        /// <summary>
        /// A set, so highlighting the same essence twice keeps one entry.
        /// </summary>
        private readonly HashSet<EssenceType> _highlightedEssences = new HashSet<EssenceType>();
        private int _teamColorIndex;
        private bool _tooltipEnabled = true;

        /// <summary>
        /// Pool type for reusing entries through Zenject.
        /// </summary>
        public class Pool : MonoMemoryPool<TroopHUDEntry>
        {
        }

        public event Action<TroopHUDEntry> OnButtonDown;
        public event Action<TroopHUDEntry> OnRightClick;
        public event Action<TroopHUDEntry> OnHoverEnter;
        public event Action<TroopHUDEntry> OnHoverExit;

        public ITroopState Troop { get; set; }
        // The movable that carries this entry's stack while it is dragged.
        public TroopHUDEntryMovable CarriedBy { get; set; }
        /// <summary>
        /// SetTroop and SetGarrisonTroop each clear the other field, and ClearTroop clears both.
        /// </summary>
        public TroopReference? GarrisonTroop { get; private set; }
        public bool IsUnlocked { get; private set; } = true;
        public bool IsInteractable { get; private set; } = true;
        public int FormationIndex { get; private set; }
        /// <summary>
        /// -1 until SetTroop or SetEmpty gives the entry a parent.
        /// </summary>
        public int ParentId { get; private set; } = -1;
        public TroopParentType ParentType { get; set; }
        public TroopUpgradeType CurrentUpgradeType { get; private set; }
        public int Size { get; private set; }
        public int MaxSize { get; private set; }
        public IDetails Details { get; private set; }
        public UITransform Container => _container;
        /// <summary>
        /// A slot without a troop or garrison troop shows no number rather than 0; a garrison troop
        /// of size 12 shows "12".
        /// </summary>
        public string AmountText => Troop == null && GarrisonTroop == null ? string.Empty : Size.ToString();
        public bool TooltipEnabled => _tooltipEnabled;
        public IReadOnlyCollection<EssenceType> HighlightedEssences => _highlightedEssences;

        public void SetFormationIndex(int formationIndex)
        {
            FormationIndex = formationIndex;
        }

        public void SetTroop(ITroopState troop, ITroopLookup troopLookup, int teamColorIndex, int maxTroopSize, bool animate,
            IRecruitmentPoolComponent recruitmentPool)
        {
            Troop = troop;
            GarrisonTroop = null;
            IsUnlocked = true;
            // Parent data comes from the stack, so a drop onto this slot targets the stack's
            // owner.
            ParentId = troop.ParentId;
            ParentType = troop.ParentType;
            CurrentUpgradeType = troop.Reference.UpgradeType;
            _teamColorIndex = teamColorIndex;
            UpdateSize(troop.Stats.Size, maxTroopSize);
            if (_portrait != null)
            {
                // The portrait load is started without waiting for its result.
                _portrait.LoadTroop(troopLookup, troop.Reference);
            }
        }

        // A troop that a town's defence holds without a stack of its own.
        public void SetGarrisonTroop(TroopReference troop, ITroopLookup troopLookup, int maxTroopSize)
        {
            // The parent id and type are left as they were, since a garrison reference carries
            // none.
            Troop = null;
            GarrisonTroop = troop;
            IsUnlocked = true;
            CurrentUpgradeType = troop.UpgradeType;
            UpdateSize(troop.Size, maxTroopSize);
            if (_portrait != null)
            {
                _portrait.LoadTroop(troopLookup, troop);
            }
        }

        public void UpdateSize(int size, int maxTroopSize)
        {
            Size = size;
            MaxSize = maxTroopSize;
            if (_amountText != null)
            {
                _amountText.Text = AmountText;
            }
        }

        public void UpdateDetails(IDetails details)
        {
            Details = details;
        }

        // The upgrade button shows while the stack can still be upgraded.
        public void EvaluateUpgradeButton()
        {
            if (_upgradeButton != null)
            {
                // Shown only for an interactable slot holding a troop stack at the base upgrade
                // level; a garrison troop alone does not show it.
                _upgradeButton.SetActive(Troop != null && IsInteractable && CurrentUpgradeType == TroopUpgradeType.Base);
            }
        }

        public void SetEmpty(int teamColorIndex, int parentId, TroopParentType parentType)
        {
            // Clearing first and then recording the parent leaves an empty slot that still names
            // its owner, which DropOn sends as the destination of a move.
            ClearTroop();
            IsUnlocked = true;
            _teamColorIndex = teamColorIndex;
            ParentId = parentId;
            ParentType = parentType;
            gameObject.SetActive(true);
        }

        public void SetLocked()
        {
            ClearTroop();
            // A locked slot refuses drops and keeps its previous parent data.
            IsUnlocked = false;
            gameObject.SetActive(true);
        }

        public void ClearTroop()
        {
            Troop = null;
            GarrisonTroop = null;
            Details = null;
            _highlightedEssences.Clear();
            // Resetting the size through UpdateSize also blanks the amount text, since both troop
            // fields are null by now.
            UpdateSize(0, 0);
        }

        public IEnumerable<EssenceType> GetEssence()
        {
            // The stack's reference is preferred over the garrison one.
            TroopReference? reference = Troop?.Reference ?? GarrisonTroop;
            if (reference == null || _factionLookup == null)
            {
                // Null rather than empty when there is nothing to look up, so callers must check
                // for it.
                return null;
            }

            // Only the first item of each pair from the faction lookup is kept.
            return _factionLookup.GetEssencesForTroops(reference.Value).Select(essence => essence.Item1).ToList();
        }

        public void SetAsHighlight(bool highlight, EssenceType essenceType)
        {
            if (highlight)
            {
                _highlightedEssences.Add(essenceType);
            }
            else
            {
                _highlightedEssences.Remove(essenceType);
            }
        }

        public Selectable GetSelectable()
        {
            return _selectable;
        }

        public void SetInteractable(bool interactable)
        {
            // IsInteractable gates the pointer events, the upgrade button and drops onto this
            // slot.
            IsInteractable = interactable;
            if (_selectable != null)
            {
                _selectable.interactable = interactable;
            }
        }

        public void SetNavigation(Navigation navigation)
        {
            if (_selectable != null)
            {
                _selectable.navigation = navigation;
            }
        }

        public void TrySetEntryAlpha(float alpha)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = alpha;
            }
        }

        public void EnableTooltip()
        {
            _tooltipEnabled = true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button reports a press, and only on an interactable slot; right
            // presses are left to OnPointerClick.
            if (IsInteractable && eventData.button == PointerEventData.InputButton.Left)
            {
                OnButtonDown?.Invoke(this);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable && eventData.button == PointerEventData.InputButton.Right)
            {
                OnRightClick?.Invoke(this);
            }
        }

        // A drag picks the stack up as a press does; it is let go over another slot or ends anywhere.
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Starting a drag goes through the same press path as OnPointerDown, but not while a
            // movable already carries this entry; a right-button drag reports nothing, since
            // OnPointerDown checks the button.
            if (CarriedBy == null)
            {
                OnPointerDown(eventData);
            }
        }

        /// <summary>
        /// Left empty; implementing IDragHandler is what makes Unity treat this object as the
        /// dragged one, so begin and end drag reach it and drops receive it as pointerDrag.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Ends the drag whether or not it was dropped on a slot; without a carrying movable
            // nothing happens.
            CarriedBy?.EndDrag();
        }

        public void OnDrop(PointerEventData eventData)
        {
            // The dragged object is the source entry; its movable performs the drop with this
            // entry as target, and nothing happens when the dragged object is not a carried troop
            // entry.
            eventData.pointerDrag?.GetComponent<TroopHUDEntry>()?.CarriedBy?.DropOn(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverEnter?.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverExit?.Invoke(this);
        }
    }

    // The stack picked up from a troop HUD while it is dragged to another slot.
    public class TroopHUDEntryMovable : MonoBehaviour
    {
        public event Action OnEndMove;
        public event Action<TroopHUDEntry> OnForceSplit;

        /// <summary>
        /// The entry being moved; SplitTarget is set only by ForceSplit.
        /// </summary>
        public TroopHUDEntry Source { get; private set; }
        public TroopHUDEntry SplitTarget { get; private set; }
        public bool IsDragging => Source != null;

        [Inject] private IClientAdventureFacade _adventureFacade;

        public void BeginDrag(TroopHUDEntry entry, Vector3 startPosition)
        {
            Source = entry;
            // This back link is how OnEndDrag and OnDrop on the entries reach the movable.
            entry.CarriedBy = this;
            transform.position = startPosition;
            gameObject.SetActive(true);
        }

        // Drops the dragged stack: the move is over.
        public void EndDrag()
        {
            if (!IsDragging)
            {
                return;
            }

            // Reset runs before OnEndMove, so listeners already see IsDragging false and the
            // source unlinked.
            Reset();
            OnEndMove?.Invoke();
        }

        // Lets the stack go over another unlocked slot, of this panel or another: the server moves it into an empty slot,
        // merges it into a stack of its kind (as far as that one has room) or swaps it with another stack.
        public void DropOn(TroopHUDEntry target)
        {
            TroopHUDEntry source = Source;
            // Nothing is sent for a source without a troop stack, a drop onto itself, or a locked
            // or non-interactable target; a drop does not end the drag, OnEndDrag does.
            if (source?.Troop == null || target == source || !target.IsUnlocked || !target.IsInteractable)
            {
                return;
            }
            ITroopState troop = source.Troop;
            if (target.Troop != null && target.Troop.Reference.IsSameKind(troop.Reference))
            {
                // Merging moves as much as fits: with the target at 15 of 20 and 8 dragged, 5
                // move; a full target gives 0 and nothing is sent; a MaxSize of 0 sends the whole
                // stack.
                int amount = target.MaxSize > 0 ? Mathf.Min(troop.Stats.Size, target.MaxSize - target.Size) : troop.Stats.Size;
                if (amount > 0)
                {
                    _adventureFacade.Commands.SplitTroop(troop.Id, amount, target.FormationIndex, target.ParentId, target.ParentType);
                }
                return;
            }
            // Any other target swaps places with the source; an empty target is passed as troop id
            // -1.
            _adventureFacade.Commands.SwapTroopPlace(troop.Id, source.FormationIndex, source.ParentId, source.ParentType,
                target.Troop?.Id ?? -1, target.FormationIndex, target.ParentId, target.ParentType);
        }

        // Splits the stack of the entry into the target slot instead of moving it.
        public void ForceSplit(TroopHUDEntry entry, TroopHUDEntry target)
        {
            // Unlike BeginDrag, this neither links the entry nor shows the movable; Source and
            // SplitTarget are stored for the OnForceSplit listeners to read.
            Source = entry;
            SplitTarget = target;
            OnForceSplit?.Invoke(entry);
        }

        public void Reset()
        {
            // Unlinking the source lets that entry start a new drag, since OnBeginDrag only
            // presses when CarriedBy is null.
            if (Source != null)
            {
                Source.CarriedBy = null;
            }
            Source = null;
            SplitTarget = null;
            gameObject.SetActive(false);
        }
    }

    // A troop's portrait in menus; loading it instantiates the troop's sprite under it.
    public class TroopPortraitBehavior : MonoBehaviour
    {
        /// <summary>
        /// The sprite from the last completed load; destroyed when the next load starts.
        /// </summary>
        private UISpriteAnimator _sprite;

        public TroopReference? Troop { get; private set; }
        public TroopReplacementMaterialType ReplacementType { get; private set; }
        public bool IsFlipped { get; private set; }
        public TroopDetails Details { get; private set; }

        public Async<UISpriteAnimator> LoadTroop(ITroopLookup troopLookup, TroopReference troop,
            TroopReplacementMaterialType materialType = TroopReplacementMaterialType.None)
        {
            Troop = troop;
            ReplacementType = materialType;
            // The previous sprite is destroyed before the new one is requested, so at most one
            // loaded sprite sits under the portrait.
            if (_sprite != null)
            {
                Destroy(_sprite.gameObject);
                _sprite = null;
            }

            Async<UISpriteAnimator> result = new Async<UISpriteAnimator>();
            // The returned Async completes when the lookup finishes instantiating the sprite under
            // this transform.
            troopLookup.InstantiateUISprite(troop, transform, true, materialType).Wait(sprite =>
            {
                _sprite = sprite;
                result.Complete(sprite);
            });
            return result;
        }

        public void SetReplacementType(TroopReplacementMaterialType materialType)
        {
            // Only records the type; the sprite already loaded is not rebuilt.
            ReplacementType = materialType;
        }

        public void SetFlipped(bool flipped)
        {
            IsFlipped = flipped;
            Vector3 scale = transform.localScale;
            // Taking the absolute value first makes repeated calls agree: a scale x of 2 or -2
            // becomes -2 when flipped and 2 when not.
            scale.x = Mathf.Abs(scale.x) * (flipped ? -1f : 1f);
            transform.localScale = scale;
        }

        public void SetDetails(TroopDetails details)
        {
            Details = details;
        }
    }
}
