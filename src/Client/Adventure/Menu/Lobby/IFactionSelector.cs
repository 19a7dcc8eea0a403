/*
 * Declares a selector that asks for a faction and resolves to an int, and can set a team color.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby {
    public interface IFactionSelector {
        Async<int> AskForFaction();
        void SetTeamColor(int teamID);
    }
}
