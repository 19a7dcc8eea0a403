/*
 * Declares a tutorial menu opened async by tutorial type, with a close method and an open flag.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Options.SaveFile;

namespace SongsOfConquest.Client.Menu
{
    public interface ITutorialMenu
    {
        bool IsOpen { get; }
        Async Open(TutorialType type);
        void Close();
    }
}
