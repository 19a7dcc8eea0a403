/*
 * Declares a per-team overview menu with an async show, a synchronous hide and a visibility flag.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IKingdomEntityOverviewMenu
    {
        bool IsVisible { get; }
        Async Show(int teamId);
        void Hide();
    }
}
