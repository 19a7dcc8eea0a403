/*
 * Declares a codex menu with an async show and a plain hide.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Menu
{
    public interface ICodexMenu
    {
        Async Show();
        void Hide();
    }
}
