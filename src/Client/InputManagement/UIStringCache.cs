using System.Collections.Generic;
using SongsOfConquest.Client.InputManagement.Icons;

namespace SongsOfConquest.Client.InputManagement
{
    // Rich-text tags for input hints. On a gamepad an action shows as its button sprite, otherwise
    // as its bound key in brackets. Sprite tags are built once per sprite name.
    public static class UIStringCache
    {
        private static readonly Dictionary<string, string> SpriteTags = new Dictionary<string, string>();

        public static string GetSpriteTag(string spriteName)
        {
            if (string.IsNullOrEmpty(spriteName))
            {
                return string.Empty;
            }

            if (!SpriteTags.TryGetValue(spriteName, out string tag))
            {
                tag = "<sprite name=\"" + spriteName + "\">";
                SpriteTags.Add(spriteName, tag);
            }

            return tag;
        }

        public static string GetInputActionTag(ActionReference action)
        {
            IInputManager inputManager = InputManagerStaticAccessUnsafe.Current;
            if (inputManager == null)
            {
                return string.Empty;
            }

            if (inputManager.CurrentInputMode == InputMode.Gamepad && inputManager.TryGetBindingMetadata(action, out BindingMetadata metadata))
            {
                return GetSpriteTag(metadata.IconSpriteName);
            }

            return inputManager.GetMappedButtonName(action);
        }

        public static string GetGamepadControlTag(GamepadControl control)
        {
            return GetSpriteTag("Gamepad_" + control);
        }
    }
}
