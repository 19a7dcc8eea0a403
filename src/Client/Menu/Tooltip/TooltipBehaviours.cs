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
    /// The HUD panel that shows the details of what the gamepad cursor points at, drawn by the
    /// details drawer in place of the last ones; it is shown only while it has details.
    /// </summary>
    public class GamepadAdventureHUDTooltip : MonoBehaviour
    {
        [Zenject.Inject] private IDetailsDrawer _drawer;
        [Zenject.Inject] private SongsOfConquest.Common.Localization.ILocalizationHandler _localization;

        public IDetails Details { get; private set; }

        public void SetDetails(IDetails details)
        {
            Details = details;
            gameObject.SetActive(details != null);
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
            if (details != null)
            {
                UI.UITransform panel = new GameObject("Details", typeof(RectTransform)).AddComponent<UI.UITransform>();
                panel.transform.SetParent(transform);
                _drawer.StartBuild(panel, panel);
                details.Draw(_drawer, _localization);
            }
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
    /// Shows tooltips: the one of the widget under the pointer, the one of the scene object under the pointer, drawn anew each time the
    /// pointer moves, and those forced open for a location until hidden. The details drawer draws
    /// each into its tooltip panel, the side panels the details register beside it; a tooltip
    /// without contents hides its panel and puts its side panels away.
    /// </summary>
    public class TooltipManager : ITooltipManager, Zenject.ITickable, IDisposable
    {
        private readonly Dictionary<ITooltipManager.Handle, (IDetails Details, TooltipLocation Location)> _shown = new();
        private readonly IDetailsDrawer _drawer;
        private readonly SongsOfConquest.Common.Localization.ILocalizationHandler _localization;
        private int _nextId = 1;
        private Vector2 _pointer;
        private UI.UITransform _hoverPanel;
        private UI.UITransform _forcedPanel;
        private UI.UITransform _widgetPanel;
        private object _widgetShown;

        public TooltipManager(IDetailsDrawer drawer, SongsOfConquest.Common.Localization.ILocalizationHandler localization)
        {
            _drawer = drawer;
            _localization = localization;
            _pointer = UnityEngine.Input.mousePosition;
        }

        public IReadOnlyDictionary<ITooltipManager.Handle, (IDetails Details, TooltipLocation Location)> Shown => _shown;

        public ITooltipManager.Handle ForceDisplayTooltip(RuntimeSceneTooltipBehavior source, TooltipLocation location)
        {
            ITooltipManager.Handle handle = new ITooltipManager.Handle(_nextId++);
            _shown[handle] = (source.GetTooltip(location.ScreenPosition), location);
            Draw(ref _forcedPanel, "ForcedTooltip", _shown[handle].Details);
            return handle;
        }

        public void HideTooltip(ITooltipManager.Handle handle)
        {
            if (_shown.Remove(handle))
            {
                Draw(ref _forcedPanel, "ForcedTooltip", null);
            }
        }

        public void Tick()
        {
            // The hovered widget's (or text's) details, or else its tooltip's text, drawn anew when the widget or what it shows changes.
            UI.UITransform widget = UI.UITransform.Hovered;
            UI.UITextMesh text = UI.UITextMesh.Hovered;
            object shown = widget != null ? (object)widget.Details ?? widget.Tooltip : text != null ? (object)text.Details ?? text.Tooltip : null;
            if (shown != _widgetShown)
            {
                _widgetShown = shown;
                TooltipDescription tooltip = shown as TooltipDescription;
                Draw(ref _widgetPanel, "WidgetTooltip", shown as IDetails ?? (string.IsNullOrEmpty(tooltip?.Title + tooltip?.Text + tooltip?.TextKey) ? null
                    : new PlainTextDetails { Title = tooltip.Title, Text = tooltip.Text, TextKey = tooltip.TextKey }));
            }
            Vector2 pointer = UnityEngine.Input.mousePosition;
            if (pointer == _pointer)
            {
                return;
            }
            _pointer = pointer;
            RuntimeSceneTooltipBehavior hovered = UnityEngine.Object.FindObjectOfType<RuntimeSceneTooltipBehavior>();
            Draw(ref _hoverPanel, "HoverTooltip", hovered != null ? hovered.GetTooltip(pointer) : null);
        }

        public void Dispose()
        {
            foreach (UI.UITransform panel in new[] { _hoverPanel, _forcedPanel, _widgetPanel })
            {
                if (panel != null)
                {
                    UnityEngine.Object.Destroy(panel.gameObject);
                }
            }
        }

        private void Draw(ref UI.UITransform panel, string name, IDetails details)
        {
            if (panel == null)
            {
                panel = new GameObject(name, typeof(RectTransform)).AddComponent<UI.UITransform>();
                new GameObject("SidePanels", typeof(RectTransform)).AddComponent<DetailsSidePanelManager>().transform.SetParent(panel.transform);
            }
            DetailsSidePanelManager sidePanels = panel.GetComponentInChildren<DetailsSidePanelManager>(true);
            panel.gameObject.SetActive(details != null);
            // The contents of the last draw give way to the new ones; the side panels are put away.
            foreach (Transform child in panel.transform)
            {
                if (child != sidePanels.transform)
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
            sidePanels.Clear();
            if (details != null)
            {
                _drawer.StartBuild(panel, panel);
                details.Draw(_drawer, _localization);
                // The side panels the details registered stand beside the body, after it.
                sidePanels.transform.SetAsLastSibling();
                sidePanels.DrawPanels(_drawer.AllSidePanels, true);
            }
        }
    }
}
