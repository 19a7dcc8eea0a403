using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Tooltip
{
    /// <summary>
    /// Gives an object a tooltip: a plain description, or detailed contents that take its place
    /// while set (null clears them).
    /// </summary>
    public class TooltipBehaviour : MonoBehaviour
    {
        public TooltipDescription Tooltip { get; private set; }
        public IDetails OverrideDetails { get; private set; }

        public void SetTooltip(TooltipDescription tooltip)
        {
            Tooltip = tooltip;
        }

        public void SetOverrideDetails(IDetails details)
        {
            OverrideDetails = details;
        }
    }

    /// <summary>
    /// A tooltip source in the 3D scene: its contents are asked for with the screen position the
    /// tooltip is shown at, through OnGetTooltip.
    /// </summary>
    public class RuntimeSceneTooltipBehavior : MonoBehaviour
    {
        public Func<Vector2, IDetails> OnGetTooltip { get; set; }

        public IDetails GetTooltip(Vector2 screenPosition)
        {
            return OnGetTooltip?.Invoke(screenPosition);
        }
    }

    /// <summary>
    /// The HUD panel that shows the details of what the gamepad cursor points at; it is shown
    /// only while it has details.
    /// </summary>
    public class GamepadAdventureHUDTooltip : MonoBehaviour
    {
        public IDetails Details { get; private set; }

        public void SetDetails(IDetails details)
        {
            Details = details;
            gameObject.SetActive(details != null);
        }
    }

    /// <summary>
    /// Shows tooltips on request. A handle names one shown tooltip; the default handle names
    /// none, and hiding it does nothing.
    /// </summary>
    public interface ITooltipManager
    {
        Handle ForceDisplayTooltip(RuntimeSceneTooltipBehavior source, TooltipLocation location);
        void HideTooltip(Handle handle);

        public readonly struct Handle
        {
            public Handle(int id)
            {
                Id = id;
            }

            public int Id { get; }
        }
    }

    /// <summary>
    /// Keeps the tooltips that are shown, with the contents their source gave for their location.
    /// There is no tooltip view here, so showing only records them.
    /// </summary>
    public class TooltipManager : ITooltipManager
    {
        private readonly Dictionary<ITooltipManager.Handle, (IDetails Details, TooltipLocation Location)> _shown = new();
        private int _nextId = 1;

        public IReadOnlyDictionary<ITooltipManager.Handle, (IDetails Details, TooltipLocation Location)> Shown => _shown;

        public ITooltipManager.Handle ForceDisplayTooltip(RuntimeSceneTooltipBehavior source, TooltipLocation location)
        {
            ITooltipManager.Handle handle = new ITooltipManager.Handle(_nextId++);
            _shown[handle] = (source.GetTooltip(location.ScreenPosition), location);
            return handle;
        }

        public void HideTooltip(ITooltipManager.Handle handle)
        {
            _shown.Remove(handle);
        }
    }
}
