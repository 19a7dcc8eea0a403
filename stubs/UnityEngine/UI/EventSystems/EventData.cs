// Stand-in for the engine's UI event data: what is passed to the event handlers.
namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public class BaseEventData
    {
        // The event system may be null: the data then just travels to the handlers.
        public BaseEventData(EventSystem eventSystem)
        {
        }

        public bool used { get; private set; }

        public virtual void Use()
        {
            used = true;
        }

        public virtual void Reset()
        {
            used = false;
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
            moveDir = MoveDirection.None;
        }

        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            pointerId = -1;
        }

        public InputButton button { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector2 screenPosition;

        /// <summary>
        /// Unity's isValid also requires the raycaster module that produced the hit, but this stub
        /// checks only the object.
        /// </summary>
        public bool isValid => gameObject != null;
    }
}
