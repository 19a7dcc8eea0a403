/*
 * Declares a per-team troop overview menu with an async show, a synchronous hide and a visibility
 * flag.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IKingdomTroopOverviewMenu
    {
        public Async Show(int teamId);
        public void Hide();
        public bool IsVisible { get; }
    }
}
