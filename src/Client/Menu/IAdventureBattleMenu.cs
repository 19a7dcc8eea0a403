/*
 * Declares an adventure battle menu that opens either with both commanders, their troop ids and a
 * map format, or from a battle result. Both forms return an async bool.
 */
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Client.Menu
{
    public interface IAdventureBattleMenu
    {
        Async<bool> Open(
            ICommanderState attackingCommander,
            int[] attackingTroopIds,
            ICommanderState defendingCommander,
            int[] defendingTroopIds,
            MapFormat mapFormat
        );

        Async<bool> Open(
            IBattleResult result
        );

        void Hide();
    }
}
