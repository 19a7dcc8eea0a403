/*
 * Declares a menu taking an attacking commander, a joining commander and a HostileJoinType. It
 * resolves to a bool and can be force-closed.
 */
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IHostileJoinMenu
    {
        public Async<bool> ShowMenu(ICommanderState attackingCommander, ICommanderState joiningCommander, HostileJoinType type);
        public void ForceClose();
    }
}
