using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A user interface element seen through its rect transform. Active shows or hides it, Size
    /// is the rect size, Scale the local scale and Alpha the opacity of it and its children.
    /// </summary>
    public interface IUITransform : IPoolable
    {
        string Name { get; set; }

        IUITransform Parent { get; set; }

        Transform MonoTransform { get; }

        Vector3 Position { get; set; }
        Vector3 LocalPosition { get; set; }
        void SetRight(float right);

        Vector2 AnchoredPosition { get; set; }

        Vector2 Size { get; set; }

        Vector2 SizeDelta { get; set; }

        Vector3 Scale { get; set; }

        float Alpha { get; set; }

        int ChildCount { get; }

        TooltipDescription Tooltip { get; set; }

        T GetComponent<T>();

        void MakeFirstSibling();

        void MakeLastSibling();

        void DestroyAllChildren(bool onlyDestroyActive = false);

        void RebuildLayout();

        void Recolor(ColorCollection colors, bool includeChildren = true);

        void SetTeamColorIndex(int teamColorIndex);

        void SetTooltip(string text);

        void SetTooltip(string title, string description);

        void SetDetails(IDetails details);
    }
}
