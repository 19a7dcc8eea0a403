using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.SocialPlatforms;
using System.Collections.Generic;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// The tutorial menu loads all the ITutorialEntries defined in the manifest
    /// and shows them to the player as soon as the requirements defined in each
    /// entry are satisfied.
    /// </summary>
    public interface ITutorialManifest
    {
        IEnumerable<ITutorialEntry> GetAll(InputMode currentInputMode, GamepadType gamepadType, Platform currentPlatform);
        /// <summary>
        /// Callers should expect that an id may match no entry for the given mode.
        /// </summary>
        ITutorialEntry GetEntry(ushort id, InputMode currentInputMode, GamepadType gamepadType, Platform currentPlatform);
    }
}
