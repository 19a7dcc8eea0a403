using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.InputManagement.Screen
{
    // The display and its two pointer buttons.
    public interface IScreen
    {
        float Width { get; }

        float Height { get; }

        IScreenInputResponse Primary { get; }

        IScreenInputResponse Secondary { get; }
    }

    // One pointer button: where the pointer is, whether the button is down, and the handlers to
    // run on a click, while dragging and when the press ends.
    public interface IScreenInputResponse
    {
        Vector2 Position { get; }

        bool IsActive { get; }

        bool IsOverUI { get; }

        Action OnClick { get; set; }

        Action OnDrag { get; set; }

        Action OnEnd { get; set; }

        T[] GetInstancesBelow<T>() where T : Component;
    }

    public class ScreenInput : IScreen
    {
        public float Width => UnityEngine.Screen.width;

        public float Height => UnityEngine.Screen.height;

        public IScreenInputResponse Primary { get; } = new ScreenInputResponse();

        public IScreenInputResponse Secondary { get; } = new ScreenInputResponse();
    }

    // Reads the engine pointer. No pointer device is attached here, so a button is never down
    // and the click, drag and end handlers are kept but never run.
    public class ScreenInputResponse : IScreenInputResponse
    {
        public Vector2 Position => UnityEngine.Input.mousePosition;

        public bool IsActive => false;

        public bool IsOverUI => EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        public Action OnClick { get; set; }

        public Action OnDrag { get; set; }

        public Action OnEnd { get; set; }

        // The components of type T on every UI object under the pointer, nearest first.
        public T[] GetInstancesBelow<T>() where T : Component
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return Array.Empty<T>();
            }

            var hits = new List<RaycastResult>();
            eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = Position }, hits);
            var found = new List<T>();
            foreach (RaycastResult hit in hits)
            {
                T component = hit.gameObject != null ? hit.gameObject.GetComponent<T>() : null;
                if (component != null)
                {
                    found.Add(component);
                }
            }

            return found.ToArray();
        }
    }
}
