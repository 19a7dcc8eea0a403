/*
 * Sets a scroll view's scroll sensitivity to suit the current input: one speed for controllers,
 * and for mouse input a higher speed on macOS than elsewhere. The choice is made only in OnEnable,
 * so a change of input mode takes effect the next time the object is enabled.
 */
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class UIScrollSpeedHandler : MonoBehaviour
    {
        [InjectOptional]
        private IInputManager _inputManager;

        private ScrollRect _scrollRect;

        private const float PC_MOUSE_SPEED = 10f;
        private const float MAC_MOUSE_SPEED = 40f;
        private const float CONTROLLER_SPEED = 30f;

        private void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
        }

        private void OnEnable()
        {
            // The input manager is an optional injection; when it is missing, the null-conditional
            // check fails and the mouse speeds are used.
            if (_inputManager?.CurrentInputMode == InputMode.Controller)
            {
                _scrollRect.scrollSensitivity = CONTROLLER_SPEED;
            }
            else
            {
                _scrollRect.scrollSensitivity = IsMac() ? MAC_MOUSE_SPEED : PC_MOUSE_SPEED;
            }
        }

        private bool IsMac()
        {
            // Both the macOS player and the macOS editor count as Mac.
            return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
        }
    }
}
