/*
 * One cell of an inventory slot grid: a selectable UI element with a background image, an optional
 * slot-type icon and a highlight frame. The owning slot sets Slot and SlotIndex when it places the
 * entry and calls SetIcon to fill the icon and its tooltip. It then shows or hides the icon with
 * SetIconActive as artifacts come and go. Highlight pulses the icon and switches its color and the
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.UI;


namespace SongsOfConquest.Client.Adventure.UI
{
    public class InventoryHUDGridEntry : Selectable
    {
        public UIImage Image => _image;
        public UISelectionProxy SelectionProxy => _selectionProxy;

        [SerializeField] private UIImage _image;
        [SerializeField] private UIImage _icon;
        [SerializeField] private UIImage _highlightImage;
        [SerializeField] private UISelectionProxy _selectionProxy;
        [SerializeField] private Color _highlightedColor = Color.white;
        /// <summary>
        /// Icon color captured in Awake and put back whenever the entry is not highlighted.
        /// </summary>
        private Color _defaultColor;

        [System.NonSerialized] public InventoryHUDSlot Slot;
        [System.NonSerialized] public int SlotIndex;


        protected override void Awake()
        {
            // Read before anything else so that the Highlight(false) call at the end restores this
            // color.
            _defaultColor = _icon.SpriteColor;

            base.Awake();
            // Hover tooltips on this object are taken from the icon, so the text set in SetIcon
            // shows for the whole cell.
            this.gameObject.GetComponent<global::UITooltipProxy>().tooltip = _icon;
            Highlight(false);
        }


        public void SetIcon(Sprite sprite, string localizedKey, ILocalizationHandler localization)
        {
            _icon.Sprite = sprite;
            // With no sprite the icon object is switched off, and neither its size nor its tooltip
            // is touched.
            if(sprite == null)
            {
                _icon.gameObject.SetActive(false);
                return;
            }

            _icon.SetNativeSize();
            _icon.SetTooltip(localization.GetText(localizedKey));
        }


        public void ClearTooltips()
        {
            _icon.SetTooltip(null);
            _image.SetTooltip(null);
        }


        public void Highlight(bool highlight)
        {
            // Stops any running scale tween without completing it, so a new call never stacks on
            // an old pulse.
            _icon.MonoTransform.DOKill(false);
            // Only a visible icon grows to 1.1 over 0.3 seconds with an overshoot; otherwise the
            // scale snaps back to one.
            if(highlight && _icon.Active)
            {
                _icon.MonoTransform.DOScale(1.1f, 0.3f)
                    .SetEase(Ease.OutBack);
                            
            }
            else
            {
                _icon.MonoTransform.localScale = Vector3.one;
            }

            _icon.SpriteColor = highlight && _icon.Active ? _highlightedColor : _defaultColor;
            // The frame follows the flag even when the icon is hidden.
            _highlightImage.Active = highlight;

        }


        public void SetIconActive(bool active)
        {
            if(_icon == null)
            {
                return;
            }

            // An icon without a sprite stays hidden even when asked to show.
            _icon.Active = active && _icon.Sprite != null;
        }

    }
}
