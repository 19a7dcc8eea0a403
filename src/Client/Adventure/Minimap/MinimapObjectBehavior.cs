/*
 * A pooled minimap marker that shows one of six per-type child containers, places itself on the
 * HUD from map coordinates and reacts to hover signals. Activate hides all children, and SetType
 * then shows the container that SetSprite, SetSelected, SetDetails and HighlightObject act on.
 * SetSize has to come before SetPosition, because SetPosition divides by the map size that SetSize
 * stores. On a hover event, a marker whose id and type match is highlighted. Every other marker
 * goes back to the selection state read from the selection handler.
 */
using System;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Utilities.ColorUtilities;
using DG.Tweening;
using Zenject;
using Fennelia.ZenjectExtensions;
using Unity.Mathematics;
using Vector3 = UnityEngine.Vector3;
using Sprite = UnityEngine.Sprite;
using Transform = UnityEngine.Transform;
using GameObject = UnityEngine.GameObject;
using RectTransform = UnityEngine.RectTransform;
using IPoolable = Fennelia.ZenjectExtensions.IPoolable;

namespace SongsOfConquest.Client.Adventure.Minimap
{
    public class MinimapObjectBehavior : UnityEngine.MonoBehaviour, IMinimapObjectBehavior, IPoolable, IDisposable
    {
        [Inject] private IHUDActionSignals _hudActionSignals;
        [Inject] private ISelectionHandler _selectionHandler;

        [UnityEngine.SerializeField]
        private TeamColorController _colorController;

        [UnityEngine.SerializeField]
        private TypeContainer _wielder;
        [UnityEngine.SerializeField]
        private TypeContainer _town;
        [UnityEngine.SerializeField]
        private TypeContainer _largeSettlement;
        [UnityEngine.SerializeField]
        private TypeContainer _smallSettlement;
        [UnityEngine.SerializeField]
        private TypeContainer _objective;
        [UnityEngine.SerializeField]
        private TypeContainer _misc;

        /// <summary>
        /// Fetched lazily on the first SetPosition call and reused afterwards.
        /// </summary>
        private RectTransform _rectTransform;
        private int2 _hudSize;
        private int2 _mapSize;
        /// <summary>
        /// HUD pixels per map tile on each axis, computed in SetSize.
        /// </summary>
        private float2 _tileSize;
        private MinimapObjectType _currentType;
        /// <summary>
        /// Compared with hover signal ids and selected entity ids. SetType sets it to -1 for Misc
        /// and Objective, but a later SetId call overwrites that.
        /// </summary>
        private int _id;

        /// <summary>
        /// Maps a type to its serialized container. Any value other than the six listed throws
        /// NotImplementedException, so every method that calls this with _currentType throws too.
        /// </summary>
        private TypeContainer GetContainer(MinimapObjectType type)
        {
            switch (type)
            {
                case MinimapObjectType.Wielder:
                    return _wielder;
                case MinimapObjectType.Town:
                    return _town;
                case MinimapObjectType.LargeSettlement:
                    return _largeSettlement;
                case MinimapObjectType.SmallSettlement:
                    return _smallSettlement;
                case MinimapObjectType.Objective:
                    return _objective;
                case MinimapObjectType.Misc:
                    return _misc;
            }

            throw new NotImplementedException("Missing implementation for " + type.ToString());
        }

        /// <summary>
        /// Handlers are attached in Awake and removed in OnDestroy, so they stay attached through
        /// Deactivate and Activate cycles of a pooled object.
        /// </summary>
        private void Awake()
        {
            _hudActionSignals.OnHoverTown += HandleHoverTown;
            _hudActionSignals.OnHoverWielder += HandleHoverWielder;
        }

        private void OnDestroy()
        {
            _hudActionSignals.OnHoverTown -= HandleHoverTown;
            _hudActionSignals.OnHoverWielder -= HandleHoverWielder;
        }

        /// <summary>
        /// Every marker receives every wielder hover event. Only the marker with a matching id and
        /// Wielder type is highlighted, and all others, including on hover exit, go through
        /// ClearHighlight.
        /// </summary>
        private void HandleHoverWielder(int id, bool cursorIsOver)
        {
            if (cursorIsOver && id == _id && _currentType == MinimapObjectType.Wielder)
            {
                HighlightObject();
                return;
            }
            ClearHighlight();
        }

        private void HandleHoverTown(int id, bool cursorIsOver)
        {
            // Town hover events apply to all three building types.
            if (cursorIsOver && _id == id && (_currentType == MinimapObjectType.Town || _currentType == MinimapObjectType.LargeSettlement || _currentType == MinimapObjectType.SmallSettlement))
            {
                HighlightObject();
                return;
            }
            ClearHighlight();
        }

        /// <summary>
        /// Restores the selection outline rather than simply hiding it. A building stays selected
        /// if its id equals the selected map entity's id, and a wielder if its id equals the
        /// selected commander's id. For example, a wielder with id 7 keeps a white outline while
        /// commander 7 is selected.
        /// </summary>
        private void ClearHighlight()
        {
            if (IsBuilding(_currentType) && _selectionHandler.SelectedMapEntity != null)
            {
                SetSelected(_selectionHandler.SelectedMapEntity.Id == _id);
            }
            else if (_currentType == MinimapObjectType.Wielder && _selectionHandler.SelectedCommander != null)
            {
                SetSelected(_selectionHandler.SelectedCommander.Id == _id);
            }
            else
            {
                SetSelected(false);
            }
        }

        private void HighlightObject()
        {
            // The outline is optional per type, so types without one only get the scale punch.
            TypeContainer container = GetContainer(_currentType);
            if (container.selectedContainer != null)
            {
                container.selectedContainer.gameObject.SetActive(true);
                container.selectedContainer.color = GameColors.Highlight;
            }

            // Running tweens are killed and the scale is reset first so repeated hovers do not
            // stack punches. The punch therefore always starts from scale one.
            transform.DOKill();
            transform.localScale = Vector3.one;
            // Punches by 0.5 over 0.1 seconds with vibrato 10 and elasticity 1. SetUpdate(true)
            // runs the tween on unscaled time, so it still plays while the time scale is zero.
            transform.DOPunchScale(Vector3.one * 0.5f, 0.1f, 10, 1).SetUpdate(true);
        }

        private bool IsBuilding(MinimapObjectType type)
        {
            return type == MinimapObjectType.Town || type == MinimapObjectType.LargeSettlement || type == MinimapObjectType.SmallSettlement;
        }

        /// <summary>
        /// Hiding every child, including all type containers, means a reused pooled object shows
        /// nothing until SetType is called.
        /// </summary>
        public void Activate()
        {
            gameObject.SetActive(true);
            HideAllChildren();
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        private void HideAllChildren()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        public void SetSize(int2 mapSize, int2 hudSize)
        {
            _mapSize = mapSize;
            _hudSize = hudSize;

            // With a HUD of 200x200 and a map of 100x50, the tile size is (2, 4). A zero map
            // dimension gives an infinite tile size.
            _tileSize = new float2((float)_hudSize.x / (float)_mapSize.x, (float)_hudSize.y / (float)_mapSize.y);
        }

        public void SetPosition(int2 point, int2 size)
        {
            // The position is the point's fraction of the map scaled to HUD pixels, plus half the
            // footprint and half a tile. For example, with a map 100 wide, a HUD 200 wide, point x
            // 10 and size x 2, the result is 200*0.1 + (1+0.5)*2 = 23.
            float percentX = (float)point.x / (float)_mapSize.x;
            float percentY = (float)point.y / (float)_mapSize.y;
            float2 offset = new float2((float)size.x / 2f + 0.5f, (float)size.y / 2f + 0.5f) * _tileSize;

            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            _rectTransform.localPosition = new Vector3(_hudSize.x * percentX + offset.x, _hudSize.y * percentY + offset.y, 0f);
        }

        /// <summary>
        /// Only the new type's container is activated. A container shown for an earlier type stays
        /// active until Activate hides the children.
        /// </summary>
        public void SetType(MinimapObjectType type)
        {
            _currentType = type;
            if (type == MinimapObjectType.Misc || type == MinimapObjectType.Objective)
            {
                _id = -1;
            }

            GetContainer(type).container.SetActive(true);
        }

        /// <summary>
        /// The sprite is replaced only when the type allows it and has an image. The image is then
        /// resized to the sprite's native size and hidden when the sprite is null.
        /// </summary>
        public void SetSprite(Sprite sprite)
        {
            TypeContainer container = GetContainer(_currentType);
            UIImage uiImage = container.sprite;
            if (container.allowOverrideSprite && uiImage != null)
            {
                uiImage.Sprite = sprite;
                uiImage.SetNativeSize();
                uiImage.gameObject.SetActive(uiImage.Sprite != null);
            }
        }

        /// <summary>
        /// Lets callers check before calling SetSprite, which silently ignores types that cannot be
        /// overridden.
        /// </summary>
        public bool CanSetSprite()
        {
            return GetContainer(_currentType).allowOverrideSprite;
        }

        public void SetColor(int team)
        {
            _colorController.Color = team;
        }

        public void SetScale(float scale)
        {
            transform.localScale = Vector3.one * scale;
        }

        public void SetParent(Transform parent)
        {
            transform.SetParent(parent);
        }

        public void SetAsLastSibling()
        {
            transform.SetAsLastSibling();
        }

        public void SetSelected(bool selected)
        {
            TypeContainer container = GetContainer(_currentType);
            if (container.selectedContainer != null)
            {
                container.selectedContainer.gameObject.SetActive(selected);
                // Resets the outline colour to white, undoing the highlight colour that
                // HighlightObject set.
                container.selectedContainer.color = UnityEngine.Color.white;
            }
        }

        public void SetDetails(IDetails details)
        {
            // Types without an icon image ignore details.
            UIImage uiImage = GetContainer(_currentType).sprite;
            if (uiImage == null)
            {
                return;
            }

            uiImage.SetDetails(details);
        }

        public void SetId(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Holds the serialized parts for one type: the root object, an optional selection outline,
        /// an optional icon image, and whether SetSprite may replace the icon.
        /// </summary>
        [System.Serializable]
        public struct TypeContainer
        {
            public GameObject container;
            public UnityEngine.UI.Image selectedContainer;
            public UIImage sprite;
            public bool allowOverrideSprite;
        }

        public void Dispose()
        {
            
        }
    }
}
