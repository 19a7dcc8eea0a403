using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.SocialPlatforms;

namespace Client.Tests
{
    internal static class TutorialData
    {
        // The scene's tutorial manifest holds an entry of every type (stubs/Player/Scenes.cs): the one a test relies on, as the keyboard player gets it.
        internal static ITutorialEntry Add(ITutorialManifest manifest, TutorialType type)
        {
            return manifest.GetEntry((ushort)type, InputMode.Keyboard, default(GamepadType), default(Platform));
        }
    }
}
