using UnityEngine;

namespace SongsOfConquest.Client.Menu.Tooltip
{
    /// <summary>
    /// The text a widget shows when hovered: an optional title over a body text. The body may
    /// also be given as a localization key (TextKey) that the tooltip view resolves when shown.
    /// </summary>
    public class TooltipDescription
    {
        public TooltipDescription(string text)
        {
            Text = text;
        }

        public TooltipDescription(string title, string text, int factionIndex = -1)
        {
            Title = title;
            Text = text;
            FactionIndex = factionIndex;
        }

        public string Title { get; set; }
        public string Text { get; set; }
        public string TextKey { get; set; }

        /// <summary>
        /// Faction whose styling the tooltip uses; -1 is the plain styling.
        /// </summary>
        public int FactionIndex { get; }
    }

    /// <summary>
    /// Where a tooltip is anchored, in screen pixels.
    /// </summary>
    public readonly struct TooltipLocation
    {
        public TooltipLocation(Vector2 screenPosition)
        {
            ScreenPosition = screenPosition;
        }

        public Vector2 ScreenPosition { get; }
    }

    /// <summary>
    /// Pins the tooltip of this object to a fixed spot while a gamepad is used, instead of
    /// following the selection. Use switches the pinning on; GamepadLocation is the spot.
    /// </summary>
    public class StaticTooltipLocation : MonoBehaviour
    {
        [SerializeField] private bool _use = true;

        public bool Use
        {
            get => _use;
            set => _use = value;
        }

        public RectTransform GamepadLocation { get; set; }
    }

    /// <summary>
    /// Marks a widget that can show its tooltip inside another panel instead of floating.
    /// </summary>
    public interface ITooltipable
    {
    }
}
