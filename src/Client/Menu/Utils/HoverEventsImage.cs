using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu.Utils
{
    /// <summary>
    /// Handy component for raising events on an image component such as OnBeginHover
    /// and OnEndHover, in situations involving pseudo-clicking and pseudo-hovering,
    /// so that we can work around the built-in UI.Button functionality for those types of setups
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class HoverEventsImage : MonoBehaviour
    {
        [Inject] private InputManagement.IInputManager _inputManager;
        public System.Action OnBeginHover;
        public System.Action OnEndHover;

        private Image _image;
        public bool IsHoveringImage { get; private set; }

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        private void Update()
        {
            // In controller mode the method returns before updating IsHoveringImage, so the hover
            // state freezes; switching back to pointer input can raise the pending begin or end
            // event then.
            bool isPointerInput = _inputManager.CurrentInputMode != InputManagement.InputMode.ControllerInput;
            if (!isPointerInput) return;
            
            Image[] images = _inputManager.Screen.Primary.GetInstancesBelow<Image>();
            
            bool foundMatch = false;
            for (int i = 0; i < images.Length; i++)
            {
                // Compares by reference, so only this exact Image counts, not another image at the
                // same position.
                if (ReferenceEquals(images[i], _image))
                {
                    foundMatch = true;
                    break;
                }
            }

            // Events fire only on a change of state, so each hover raises one begin and one end.
            if (!IsHoveringImage && foundMatch)
            {
                OnBeginHover.SafeInvoke();
            }

            if (IsHoveringImage && !foundMatch)
            {
               OnEndHover.SafeInvoke();
            }

            // Assigned after both checks so they compare against last frame's state.
            IsHoveringImage = foundMatch;
        }
    }
}
