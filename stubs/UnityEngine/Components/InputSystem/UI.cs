// Stand-in for the input system's UI glue: the UI input module component and the pointer event data that records the pointer kind.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public enum UIPointerType
    {
        None = 0,
        MouseOrPen = 1,
        Touch = 2
    }

    // No device sends input, so the module has nothing to route to the event system.
    public class InputSystemUIInputModule : UIBehaviour
    {
    }

    public class ExtendedPointerEventData : PointerEventData
    {
        public ExtendedPointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public UIPointerType pointerType { get; set; }

        public int touchId { get; set; }
    }
}
