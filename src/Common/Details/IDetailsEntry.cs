/*
 * Poolable details row whose icon, icon size, text, value text, background flag, height and
 * background color are all settable.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client.UI;
    using UnityEngine;

    public interface IDetailsEntry : IUITransform, IPoolable
    {
        Sprite Icon { get; set; }
        int IconSize { get; set; }
        string Text { get; set; }
        string ValueText { get; set; }
        bool Background { get; set; }
        int Height { get; set; }
        Color BackgroundColor { get; set; }
    }
}
