using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement.Icons
{
    // Gamepad controls that have an icon but no action of their own.
    public enum GamepadControl
    {
        LeftStick,
        RightStick,
        Dpad
    }

    // One controller picture of the gamepad help overlay, with a label per group of controls.
    public class GamepadControlsEntry : MonoBehaviour
    {
        public UITextMesh FaceButtonsLabel;
        public UITextMesh LeftBumperTriggerLabel;
        public UITextMesh RightBumperTriggerLabel;
        public UITextMesh SelectButtonLabel;
        public UITextMesh StartButtonLabel;
        public UITextMesh LeftStickLabel;
        public UITextMesh RightStickLabel;
        public UITextMesh DpadLabel;
    }
}
