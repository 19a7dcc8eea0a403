/*
 * Holds the IUITransform behaviour as static helpers over a Component, so that UITransform and
 * UITextMesh, which derive from different base classes, share one implementation. Every helper
 * reads the component's transform as a RectTransform, and each call stands alone with no shared
 * state.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.View.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // The IUITransform behaviour shared by UITransform and UITextMesh, which have different bases.
    internal static class UITransformOperations
    {
        public static IUITransform GetParent(Component component)
        {
            var parent = component.transform.parent;
            // Returns null both when there is no parent and when the parent has no IUITransform
            // component.
            return parent != null ? parent.GetComponent<IUITransform>() : null;
        }

        public static void SetParent(Component component, IUITransform parent)
        {
            // Passing false keeps the local position, rotation and scale, so the child keeps its
            // layout under the new parent rather than its world placement.
            component.transform.SetParent(parent != null ? parent.MonoTransform : null, false);
        }

        public static Vector2 GetSize(Component component)
        {
            return ((RectTransform)component.transform).rect.size;
        }

        public static void SetSize(Component component, Vector2 size)
        {
            var rectTransform = (RectTransform)component.transform;
            // Each axis is sized relative to the current anchors, so stretched anchors can make
            // the resulting rect differ from a plain sizeDelta.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }

        public static float GetAlpha(Component component)
        {
            var group = component.GetComponent<CanvasGroup>();
            // With no CanvasGroup the element counts as fully opaque.
            return group != null ? group.alpha : 1f;
        }

        public static void SetAlpha(Component component, float alpha)
        {
            var group = component.GetComponent<CanvasGroup>();
            if (group == null)
            {
                // A CanvasGroup is added on the first set, so later gets read the stored value.
                group = component.gameObject.AddComponent<CanvasGroup>();
            }
            group.alpha = alpha;
        }

        public static void DestroyAllChildren(Component component, bool onlyDestroyActive)
        {
            // Children are gathered first so that the transform is not iterated while objects are
            // being destroyed. Destroy takes effect at the end of the frame, so ChildCount still
            // counts them until then.
            var children = new List<GameObject>();
            foreach (Transform child in component.transform)
            {
                if (!onlyDestroyActive || child.gameObject.activeSelf)
                {
                    children.Add(child.gameObject);
                }
            }
            foreach (var child in children)
            {
                Object.Destroy(child);
            }
        }

        public static void RebuildLayout(Component component)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)component.transform);
        }

        public static void Recolor(Component component, ColorCollection colors, bool includeChildren)
        {
            // With children included, inactive graphics are recoloured too.
            var graphics = includeChildren ? component.GetComponentsInChildren<Graphic>(true) : component.GetComponents<Graphic>();
            foreach (var graphic in graphics)
            {
                var primary = colors.Primary;
                // Only red, green and blue are replaced; each graphic keeps its own alpha, so
                // faded parts stay faded.
                graphic.color = new Color(primary.r, primary.g, primary.b, graphic.color.a);
            }
        }

        // The screen point as a fraction of the rect: (0,0) bottom left, (1,1) top right.
        public static Vector2 ToLocalPercent(Component component, Vector2 screenPoint)
        {
            var rect = ((RectTransform)component.transform).rect;
            // The screen point is taken as a world position and converted into the rect's local
            // space.
            Vector2 local = component.transform.InverseTransformPoint(screenPoint);
            return new Vector2(
                rect.width > 0f ? (local.x - rect.xMin) / rect.width : 0f,
                rect.height > 0f ? (local.y - rect.yMin) / rect.height : 0f);
        }

        public static void SetTeamColorIndex(Component component, int teamColorIndex)
        {
            // Includes inactive controllers, so hidden parts show the right team colour once they
            // are activated.
            foreach (var controller in component.GetComponentsInChildren<TeamColorController>(true))
            {
                controller.Color = teamColorIndex;
            }
        }
    }
}
