/*
 * Declares a single operation that sets up a battle inside an existing game. It takes two army
 * references, a map format and the attacker's post-battle actions.
 */
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Client.Battle.AsyncOperations.Utils
{
    public interface IBattleGameFactory
    {
        void Create(
            IGame game,
            ArmyReference attackingArmy,
            ArmyReference defendingArmy,
            MapFormat map,
            PostBattleAction[] attackerPostBattleActions);
    }
}
