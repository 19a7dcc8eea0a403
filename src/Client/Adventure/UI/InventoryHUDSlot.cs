/*
 * Lays out an inventory slot as a grid of pooled cells and selection frames, places draggable
 * artifacts on those cells by position index, and turns dropped pointer positions back into
 * indices. Init records the configured cell count. SetOwner then hands over the owning HUD and the
 * two pools and builds the grid. Refresh, AddArtifact and AddTintedArtifactImage read the cell
 * arrays, so they only work after that. _grids, _selections and _storedArtifacts are indexed in
 * step by position index. For consumables the grid grows downward with the highest occupied index,
 * keeps extra empty cells after it, and is rebuilt when an artifact lands in one of the last two
 * cells.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using Fennelia.Utilities;
using System.Linq;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Gamestate;
using Zenject;
using JetBrains.Annotations;
using SongsOfConquest.Client.UI;

#pragma warning disable 0649

namespace SongsOfConquest.Client.Adventure.UI
{
    public class InventoryHUDSlot : MonoBehaviour, IDropHandler
    {
        /// <summary>
        /// Number of empty cells kept after the highest occupied consumable index when the grid is
        /// sized.
        /// </summary>
        public const int AdditionalSlotsWhenFull = 3;

        /// <summary>
        /// Columns times rows; every per-cell array is at least this long.
        /// </summary>
        public int CellsCount => _cells.x * _cells.y;
        public InventoryHUD HudParent => _hudParent;

        [UnityEngine.Serialization.FormerlySerializedAs("_slot")] public SongsOfConquest.Common.InventorySlot Slot;
        [SerializeField] [Tooltip("The cells building up the inventory")] Vector2Int _cells = new Vector2Int(1,1);
        [SerializeField] [Tooltip("The size of the cells building up the inventory")] Vector2Int _cellSize = new Vector2Int(32,32);
        [SerializeField] [Tooltip("The size-mod of item artwork")] float _spriteSizeModifier = 1;
        [SerializeField] [Tooltip("The sprite to use for empty cells")] private Sprite _cellSpriteEmpty = default;
        [SerializeField] [Tooltip("The sprite to use for the type of slot icon (if any)")] private Sprite _iconSprite = default;
        [SerializeField] string _localizationKey = default;

        [Header("Parents")]
        [SerializeField] RectTransform _gridEntryParent = default;
        [SerializeField] RectTransform _artifactParent = default;
        [SerializeField] RectTransform _selectionFrameParent = default;

        [Header("Optional")]
        [SerializeField, CanBeNull] Image _tintedArtifactImage = default;
        [SerializeField, CanBeNull] ScrollRect _scrollRect = default;
        [SerializeField, CanBeNull] AutoScrollToSelected _autoScroll = default;

        InventoryHUD _hudParent;
        /// <summary>
        /// Pools supplied by SetOwner; BuildGrid takes cells and frames from them and ClearGrid
        /// gives them back.
        /// </summary>
        SimplePool<InventoryHUDGridEntry> _entryPool;
        SimplePool<RectTransform> _selectionPool;

        InventoryHUDGridEntry[] _grids;
        InventoryArtifactMovable[] _storedArtifacts;
        RectTransform[] _selections;
        /// <summary>
        /// Local center of the top-left cell; IndexToPosition and PositionToIndex both measure from
        /// here.
        /// </summary>
        Vector2 _artifactPositionsOrigo;
        /// <summary>
        /// Cell counts as configured, captured in Init; the consumables grid never gets fewer rows
        /// than this.
        /// </summary>
        Vector2Int _defaultCells = default;

        [Inject] IClientAdventureFacade _adventureFacade;
        [Inject] ILocalizationHandler _localization;

        public void Init()
        {
            _defaultCells = _cells;

            GetComponent<Image>().enabled = false;
            // _hudParent is still unset here, so only the height and the origin are computed, from
            // the configured cells.
            RecalculateCells();
        }


        /// <summary>
        /// Resizes before rebuilding so the new cells use the new origin; ClearGrid first returns
        /// every old cell and frame to the pools.
        /// </summary>
        public void RecalculateAndRebuild(int size)
        {
            RecalculateCells(size);
            ClearGrid();
            BuildGrid();
        }

        void RecalculateCells(int forcedSize = 0)
        {
            RectTransform rt = GetComponent<RectTransform>();
            if(Slot == InventorySlot.consumables && _hudParent != null)
            {
                var artifacts = _adventureFacade.Artifacts.GetForOwner(_hudParent.OwnerId, Slot);
                if (artifacts == null || artifacts.Length == 0)
                {
                    _cells = _defaultCells;
                }
                else
                {
                    // Example: highest index 7 gives (7 + 3) / 2 = 5; with 3 default rows and
                    // forcedSize 8 (which gives 4), the row count becomes ceil(max(3, 5, 4)) = 5.
                    // Only rows change; the column count stays as configured.
                    float highestIndex = (artifacts.OrderByDescending(i => i.PositionIndex).First().PositionIndex + AdditionalSlotsWhenFull) / 2f;
                    _cells.y = Mathf.CeilToInt(Mathf.Max(_defaultCells.y, highestIndex, forcedSize / 2f));
                }
            }
            
            // Only the height follows the row count; the width is kept.
            rt.sizeDelta = new Vector2(
                    rt.sizeDelta.x,
                    _cells.y * _cellSize.y
            );

            // Forces the parent layout so that rt.rect already has the new height before the
            // origin is computed from it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            // rect.min is the bottom-left corner, and adding half a cell gives the bottom-left
            // cell center; the next line lifts it by (rows - 1) cells to the top row. Example:
            // rect min (0, 0), 32-pixel cells and 4 rows give an origin of (16, 112).
            var cornerPoint = rt.rect.min + (Vector2)(_cellSize / 2);
            _artifactPositionsOrigo = new Vector3(cornerPoint.x, cornerPoint.y + (_cells.y - 1) * _cellSize.y);
        }


        public void SetOwner(InventoryHUD hudParent, SimplePool<InventoryHUDGridEntry> entryPool, SimplePool<RectTransform> selectionPool)
        {
            if(_scrollRect != null)
            {
                // Scrolls back to the top for the new owner.
                _scrollRect.verticalNormalizedPosition = 1;
            }

            _hudParent = hudParent;
            _entryPool = entryPool;
            _selectionPool = selectionPool;

            RecalculateCells();
            BuildGrid();            
        }

        void BuildGrid()
        {
            var cells = CellsCount;
            // Arrays are reallocated only when too small, so a smaller rebuild reuses longer
            // arrays; after ClearGrid, _grids is null and new arrays are always made.
            if(_grids == null || _grids.Length < cells)
            {
                _grids = new InventoryHUDGridEntry[cells];
                _selections = new RectTransform[cells];
                _storedArtifacts = new InventoryArtifactMovable[cells];
            }

            for(int i = 0; i < cells; ++i)
            {
                // Entry
                var entry = _entryPool.Take();
                // Each pooled entry is reset to the empty-cell look, since it may come back from
                // another use.
                entry.Image.Sprite = _cellSpriteEmpty;
                entry.Image.SetNativeSize();
                var rt = entry.transform as RectTransform;
                rt.SetParent(_gridEntryParent);
                rt.localPosition = IndexToPosition(i);
                rt.localScale = Vector3.one;
                rt.SetAsFirstSibling();
                
                // SelectionFrame
                RectTransform selectionTransform = _selectionPool.Take();
                // The frame copies the entry's size so it outlines the cell.
                selectionTransform.sizeDelta = rt.sizeDelta;
                selectionTransform.SetParent(_selectionFrameParent);
                selectionTransform.localPosition = IndexToPosition(i);
                selectionTransform.localScale = Vector3.one;
                selectionTransform.SetAsFirstSibling();

                // Entry Selection Frame
                entry.SelectionProxy.OnSelect += (UISelectionProxy _, BaseEventData _) => {
                    selectionTransform.gameObject.SetActive(InputManagement.InputManagerStaticAccessUnsafe.Current.CurrentInputMode == InputManagement.InputMode.Controller);
                };
                entry.SelectionProxy.OnDeselect += (UISelectionProxy _ , BaseEventData _) => {
                    selectionTransform.gameObject.SetActive(false);
                };

                entry.Slot = this;
                entry.SlotIndex = i;
                entry.SetIcon(_iconSprite, _localizationKey, _localization);
                _grids[i] = entry;
                _selections[i] = selectionTransform;
                // Every cell starts with no artifact; AddArtifact fills the index.
                _storedArtifacts[i] = null;
            }
        }

        public void ClearGrid()
        {
            if(_grids != null)
            {
                // Entries
                foreach (var entry in _grids)
                {
                    _entryPool.Recycle(entry);
                }
                _grids = null;
            }

            if(_selections != null)
            {
                // Selection Frames
                foreach (var selectionFrame in _selections)
                {
                    _selectionPool.Recycle(selectionFrame);
                }
                _selections = null;
            }
        }


        public void Refresh()
        {
            // Shows the slot-type icons again and clears the artifact references, so AddArtifact
            // calls can refill the grid from empty.
            SetIconsActive(true);
            for(int i = 0; i < CellsCount; ++i)
            {
                _grids[i].interactable = true;
                _storedArtifacts[i] = null;
            }

            if (_tintedArtifactImage != null)
                _tintedArtifactImage.gameObject.SetActive(false);
        }


        public void AddArtifact(InventoryArtifactMovable artifact)
        {
            // If there's only 2 hidden slots left and this is the last visible slot (assuming this is an inventory slot), resize the inventory to hide more slots
            if (Slot == InventorySlot.consumables && (artifact.PositionIndex == CellsCount - 1 || artifact.PositionIndex == CellsCount - 2))
            {
                // Example: with 6 cells, an artifact at index 5 calls RecalculateAndRebuild(8),
                // giving at least 4 rows; the rebuild makes new cells and clears every stored
                // artifact reference.
                RecalculateAndRebuild(artifact.PositionIndex + AdditionalSlotsWhenFull);
            }

            var at = artifact.transform;
            at.SetParent(_artifactParent);
            // The artifact sits on its cell center, is scaled by the sprite size modifier, and is
            // drawn above earlier artifacts.
            at.localPosition = IndexToPosition(artifact.PositionIndex);
            at.localScale = Vector3.one * _spriteSizeModifier;
            at.SetAsLastSibling();
            artifact.Activate();

            // The cell under an artifact stops being interactable, so selection goes to the
            // artifact instead.
            _grids[artifact.PositionIndex].interactable = false;

            _storedArtifacts[artifact.PositionIndex] = artifact;

            SetIconsActive(false); // should be deactivated when adding artifact
        }

        public void RefreshAutoScroll()
        {
            if(_autoScroll != null)
            {
                _autoScroll.Refresh();
            }
        }

        public void AddTintedArtifactImage(IArtifactState state, IArtifactLookup lookup)
        {
            // Uses the optional tinted image directly, so it must be assigned for any slot that
            // calls this.
            _tintedArtifactImage.sprite = lookup.GetIcon(state.Type);
            _tintedArtifactImage.gameObject.SetActive(true);
            _tintedArtifactImage.transform.localScale = Vector3.one * _spriteSizeModifier;
            _tintedArtifactImage.preserveAspect = true;
            _tintedArtifactImage.transform.SetAsLastSibling();

            SetIconsActive(false); // should be deactivated when adding artifact
        }

        void SetIconsActive(bool active)
        {
            foreach (var entry in _grids)
            {
                entry.SetIconActive(active);
            }
        }

        public void OnDrop(PointerEventData eventData)
        {
            // Only drags that carry an InventoryArtifactMovable count; anything else is ignored.
            var artifact = eventData.pointerDrag.GetComponent<InventoryArtifactMovable>();
            if(artifact == null)
            {
                return;
            }

            // The pointer is mapped into the slot's local space and then to a cell index; the
            // owning HUD decides what the drop does.
            var pointerPosition = transform.InverseTransformPoint(eventData.position);
            var index = PositionToIndex(pointerPosition);
            _hudParent.ArtifactDroppedOnSlot(artifact, this, index);
        }

        public void SetSelected(bool selected, int positionIndex)
        {
            // Does nothing once ClearGrid has dropped the frames.
            _selections?[positionIndex].gameObject.SetActive(selected);   
        }
        
        public Vector3 IndexToPosition(int positionIndex)
        {
            // Indices run left to right, then top to bottom. Example: with 2 columns and 32-pixel
            // cells, index 5 gives column 1 and row -2, so origin + (32, -64).
            var col = positionIndex % _cells.x;
            var row = -positionIndex / _cells.x;
            return _artifactPositionsOrigo + new Vector2(col * _cellSize.x, row * _cellSize.y);
        }

        int PositionToIndex(Vector2 position)
        {
            Vector2 p = position - _artifactPositionsOrigo;
            // Shifting half a cell right and down makes each cell's area start at its top-left
            // corner, so truncation picks the cell. Example: with 2 columns and 32-pixel cells,
            // origin + (30, -40) becomes (46, -56), which is row 1, column 1, index 3.
            p = new Vector2(p.x + _cellSize.x / 2, p.y - _cellSize.y / 2); // we don't want to find items intersecting the origo
            int row = (int)(-p.y / _cellSize.y);
            int col = (int)(p.x / _cellSize.x);
            return row * _cells.x + col;
        }

        public Selectable GetFirstSelectable()
        {
            // The first occupied cell in index order wins.
            foreach (var s in _storedArtifacts)
            {
                if(s != null)
                {
                    return s.GetSelectable();
                }
            }

            // An empty consumables slot offers nothing to select; other slots fall back to their
            // first cell.
            if (Slot == InventorySlot.consumables)
            {
                return null;
            }

            return _grids[0];
        }

        public InventoryHUDGridEntry TryGetEntry(int index)
        {
            if(index < 0 || _grids.Length <= index)
            {
                return null;
            }
            return _grids[index];
        }

        public InventoryArtifactMovable TryGetArtifact(int index)
        {
            // _storedArtifacts is allocated together with _grids, so the same bound applies.
            if (index < 0 || _grids.Length <= index)
            {
                return null;
            }
            return _storedArtifacts[index];
        }

        public void SetEntryNavigationGroups(int navigationGroup)
        {
            if(_grids == null)
            {
                return;
            }

            var length = _grids.Length;
            for(int i = 0; i < length; ++i)
            {
                // Artifacts share their cell's navigation group, so navigation treats them as part
                // of the same slot.
                _grids[i].navigationGroup = navigationGroup;

                var artifact = _storedArtifacts[i];
                if (artifact != null)
                {
                    artifact.GetSelectable().navigationGroup = navigationGroup;
                }
            }
        }

        public void Highlight(bool highlight)
        {
            if(_grids == null)
            {
                return;
            }

            foreach(var sel in _grids)
            {
                sel.Highlight(highlight);
            }
        }
    }
}
