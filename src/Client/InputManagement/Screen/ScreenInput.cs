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

        public IScreenInputResponse Primary { get; } = new ScreenInputResponse(0);

        public IScreenInputResponse Secondary { get; } = new ScreenInputResponse(1);
    }

    // Reads the engine pointer and one of its buttons. A click is a press and release within one
    // frame: the click handler runs, then the end handler; the button reads down during the frame
    // after the press.
    public class ScreenInputResponse : IScreenInputResponse
    {
        private readonly int _button;

        public ScreenInputResponse(int button)
        {
            _button = button;
        }

        public Vector2 Position => UnityEngine.Input.mousePosition;

        public bool IsActive => UnityEngine.Input.GetMouseButtonDown(_button);

        // A click that lands on the UI is the UI's, not the screen's.
        public void Click()
        {
            if (IsOverUI)
            {
                return;
            }

            OnClick?.Invoke();
            OnEnd?.Invoke();
        }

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
