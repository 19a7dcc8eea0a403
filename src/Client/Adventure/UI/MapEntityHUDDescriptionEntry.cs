/*
 * Fills one description row of a map entity HUD with text, an optional icon and a tooltip shared
 * by both, and can change the font, the icon details and the icon size.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.UI;


namespace SongsOfConquest.Client.Adventure.UI
{
    public class MapEntityHUDDescriptionEntry : MonoBehaviour
    {
        [SerializeField] UIImage _icon = default;
        [SerializeField] UITextMesh _text = default;

        public void SetEntry(string localizedText, Sprite icon = null, string tooltipText = null, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center)
        {
            _text.Text = localizedText;
            _text.Autosize = true;
            _text.HorizontalAlignment = horizontalAlignment;

            _icon.Sprite = icon;
            // The icon is hidden when none is given; the same tooltip, which may be null, goes to
            // both icon and text.
            _icon.gameObject.SetActive(icon != null);
            _icon.SetTooltip(tooltipText);
            _text.SetTooltip(tooltipText);
        }

        public void SetFont(FontType font)
        {
            _text.FontType = font;
        }

        public void SetIconDetails(IDetails details)
        {
            _icon.SetDetails(details);
        }


        public void SetIconSize(int size)
        {
            // The size is applied through the icon's LayoutElement preferred width and height, so
            // that component must be on the icon.
            var layoutElement = _icon.GetComponent<LayoutElement>();
            layoutElement.preferredWidth = size;
            layoutElement.preferredHeight = size;
        }
    }
}
