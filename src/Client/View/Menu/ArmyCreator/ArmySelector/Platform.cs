/*
 * Reports which platform family the running editor or player belongs to. Editor and player builds
 * of macOS and Linux map to their own values, and every other runtime platform is reported as
 * Windows.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    // The kind of build the game runs as, for the army creator's input fields.
    public static class Platform
    {
        public enum Type
        {
            Windows,
            OSX,
            Linux,
            WebGL
        }

        public static Type Current
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                        return Type.OSX;
                    case RuntimePlatform.LinuxEditor:
                    case RuntimePlatform.LinuxPlayer:
                        return Type.Linux;
                    default:
                        return Type.Windows;
                }
            }
        }
    }
}
