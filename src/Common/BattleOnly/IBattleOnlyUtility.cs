/*
 * Sets up battle-only matches in two ways: starting one with an array of armies, or joining one by
 * game code with a single army. The caller drives each stage through callbacks. Errors arrive as
 * BattleOnlyError, while load, waiting for players, versus, deployment and outro each return an
 * Async, and deployment also yields troop placements. An invite code can be stored, checked, read
 * and cleared separately, and DisbandCurrentGame ends the current game.
 */
namespace SongsOfConquest.Common.BattleOnly
{
    using System;
    using Battle;
    using Client;
    using Client.Battle;
    using Client.Menu;
    using Client.Menu.Loading;
    using Common.Config;
    using Common.Gamestate;
    using Fennelia.Networking;
    using Fennelia.Utilities;

    public interface IBattleOnlyUtility
    {
        void SetInviteCode(string gameCode);

        bool HasInviteCode();

        string GetInviteCode();

        void ClearInviteCode();

        void StartBattle(IMenuSystem menuSystem,
            BattleMode mode,
            BattleOnlyArmyDefinition[] armies,
            Action<BattleOnlyError> onError,
            Func<LoadPayload, Async> onLoad,
            Func<IGame, Async> onWaitingForPlayers,
            Func<VersusInfo, Async> onVersus,
            Func<IGame, BattleMode, Async<BattleTroopPlacementDefinition[]>> onDeployment,
            Func<Async> onOutro);

        void JoinBattle(IMenuSystem menuSystem,
            string gameCode,
            BattleOnlyArmyDefinition army,
            Action<BattleOnlyError> onError,
            Func<LoadPayload, Async> onLoad,
            Func<IGame, Async> onWaitingForPlayers,
            Func<VersusInfo, Async> onVersus,
            Func<IGame, BattleMode, Async<BattleTroopPlacementDefinition[]>> onDeployment,
            Func<Async> onOutro);

        void DisbandCurrentGame();
    }

    /// <summary>
    /// Passed to onLoad. It carries the battle mode, whether the join came through a game code, and
    /// an onGameFullyCreated Async.
    /// </summary>
    public struct LoadPayload
    {
        public BattleMode battleMode;
        public bool isJoiningWithGameCode;
        public Async onGameFullyCreated;
    }

    public struct VersusInfo
    {
        public VersusTeam attacker;
        public VersusTeam defender;
    }

    public struct VersusTeam
    {
        public string name;
        public FactionReference faction;
        public CommanderReference commander;
        public bool isLocal;
    }
}
