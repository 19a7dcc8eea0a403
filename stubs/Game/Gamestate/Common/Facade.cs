// Stand-in for the adventure facade contracts: the views of teams, commanders, troops, map entities, level and research that client and server share.
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Addons;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ICommonAdventureFacade
    {
        SongsOfConquest.Common.Gamestate.Facade.ITeamsFacade Teams { get; }
        SongsOfConquest.Common.Gamestate.Facade.ICommandersFacade Commanders { get; }
        SongsOfConquest.Common.Gamestate.Facade.ITroopsFacade Troops { get; }
        SongsOfConquest.Common.Gamestate.Facade.IMapEntitiesFacade MapEntities { get; }
        SongsOfConquest.Common.Gamestate.Facade.ILevelFacade Level { get; }
        SongsOfConquest.Common.Gamestate.Facade.IResearchFacade Research { get; }
        SongsOfConquest.Common.Gamestate.Facade.IBacteriasFacade Bacterias { get; }
        SongsOfConquest.Common.Gamestate.Facade.IAdventureCommands Commands { get; }
        IArtifactFacade Artifacts { get; }
        MapSettings MapSettings { get; set; }
        int InstanceRandomSeed { get; set; }
    }
}

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public enum TeamInteractionState
    {
        None,
        Watching,
        Outside,
        UserControlled,
        UserControlledAndNotPlayed,
        ControlUnit,
        AiControlsUnit,
        ResolveBattle,
        TakingSelectionTurn,
        TakingNoSelectionTurn,
        TakingNoTurn
    }

    public enum ScoutingDetailLevel
    {
        Unknown,
        Reduced,
        Full
    }

    public interface ITurnData
    {
        int TeamId { get; }
        bool IsAlive { get; }
        bool IsReadyToEndTurn { get; }
        bool IsCurrentlyInBattle { get; }
    }

    public interface ITeamsFacade
    {
        ITeamState[] All { get; }
        int LocalTeamInControlId { get; }
        ITeamState LocalTeamInControl { get; }
        bool IsCurrentLocal { get; }
        ITeamState[] CurrentTeams { get; }
        int CurrentRound { get; }
        TurnStyle CurrentTurnStyle { get; }
        int HumanControlledTeamsCount { get; }
        int GetNeutralTeamId { get; }
        ITeamState Get(int teamId);
        List<ITeamState> GetQueueAsTeamStates();
        bool GetIsLocal(int teamId);
        bool GetIsRemoteOrAI(int teamId);
        bool IsNotInCurrentTurn(int teamId);
        int GetClientForTeam(int teamId);
        int[] GetClientsInTeam(int teamId);
        Resource GetIncome(int teamId, ResourceType type);
        IPartnershipState GetPartnershipByTeamId(int teamId);
        IPartnershipState GetPartnershipByPartnershipId(int partnershipId);
        bool IsInPartnership(int teamId, int otherTeamId);
        bool HasNonAggressionPact(int teamId, int otherTeamId);
        TeamInteractionState GetTeamInteractionState(int teamId);
        ITurnData GetTurnData(int teamId);
        bool IsBanned(int teamId, CommanderReference commander);
        bool IsBanned(int teamId, IMapEntityBlueprint blueprint, int level);
        bool IsBanned(int teamId, MapEntityType building);
        bool IsBanned(int factionIndex, ResearchTypes research);
        bool IsBattlefieldOccupied();
        int GetChapter();
        int GetPage();
        (bool hasLimit, int limit) CommanderLevelLimit(int teamId);
        bool DoesTeamOwnAddon(int teamId, Addon addon);
        ITeamState Create(int teamId, int color, int factionIndex, string name, ITeamResourcesState resources, int commanderCountLimit);
        void AddPartnershipStates(Dictionary<int, List<int>> partnerships);
        int GetCommanderCountLimit(int teamId);
        int GetTeamStateId(StartingTeamInfo startingTeamInfo);
        void ReplaceRoundData(AdventureRoundData round);
    }

    public interface ICommandersFacade
    {
        ICommanderState[] All { get; }
        ICommanderState Get(int commanderId);
        ICommanderState[] GetForTeam(int teamId);
        ICommanderState[] GetForTeam(int teamId, bool onlyAlive, bool includeStored = true);
        ICommanderState GetAtPoint(int teamId, Vector2Int point);
        bool ExistsAtPoint(int teamId, Vector2Int point);
        int GetArmyValue(int commanderId);
        ICommanderDefinition GetDefinition(ICommanderState commander);
        ICommanderDefinition GetDefinition(int commanderId);
        IDetails GetDetails(int commanderId, bool includeActions = false);
        IDetails GetHostileDetails(int commanderId, ScoutingDetailLevel scoutingLevel, string scoutingReason, int selectedCommanderId);
        string GetName(int commanderId);
        string GetShortName(int commanderId);
        int GetReviveCost(int commanderId);
        int GetRoundsUntilRevival(int commanderId);
        int GetTotalEssenceIncome(int commanderId, EssenceType type);
        SongsOfConquest.Common.GameActions.IGameAction[] GetAvailableActions(int commanderId);
        void Add(ICommanderState commander);
        SongsOfConquest.Server.Gamestate.Facade.CommanderPayload CreateStartingCommanderInFull(CommanderReference reference, SongsOfConquest.Server.Gamestate.Facade.CommanderSpawnPoint spawnPoint, IAiAdventureDifficultySettings difficultySettings, bool isRandomReference);
    }

    public class ShallowTroopInventory
    {
        public bool HasRoom;
    }

    public interface ITroopsFacade
    {
        ITroopState Get(int troopId);
        ITroopState[] GetForCommander(int commanderId);
        ITroopState[] GetForMapEntity(int mapEntityId);
        AdventureTroopDetails GetDetails(int troopId);
        AdventureTroopDetails GetDetails(TroopReference reference);
        AdventureTroopDetails GetDetails(TroopReference reference, int maxTroopSize);
        AdventureTroopDetails GetDetails(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType, int maxTroopSize);
        ShallowTroopInventory GetShallowTroopInventory(int parentId, TroopParentType parentType, TroopReference[] addedTroops);
        Cost GetTotalPurchaseCost(TroopReference reference, IRecruitmentPoolComponent recruitmentPool, ITeamState purchaser, int amount);
        IUnitDefinition GetUnitDefinition(TroopReference reference);
        void Add(ITroopState troop);
    }

    public interface IMapEntitiesFacade
    {
        IEnumerable<IMapEntity> All { get; }
        IMapEntity Get(int mapEntityId);
        bool Exists(int mapEntityId);
        IMapEntity GetAt(int teamId, Vector2Int point);
        IMapEntity[] GetAllOfType(MapEntityType type);
        IMapEntity[] GetAllOfType(ushort blueprintId);
        IEnumerable<IMapEntity> GetAllOwnedEntities(int teamId);
        IEnumerable<IMapEntity> GetAllOwnedEntitiesOfType(int teamId, ushort blueprintId);
        IEnumerable<IMapEntity> GetAllOwnedEntitiesWithComponent<T>(int teamId) where T : class;
        IEnumerable<IMapEntity> GetAllOwnedEntitiesWithinCategory(int teamId, MapEntityCategory category);
        IEnumerable<IMapEntity> GetAllEntitiesWithComponent<T>() where T : class;
        IEnumerable<IMapEntity> GetChildEntities(int mapEntityId);
        IMapEntity GetParentEntity(IMapEntity mapEntity);
        IMapEntity GetParentEntity(int mapEntityId);
        T GetComponentOf<T>(IMapEntity mapEntity) where T : class;
        IMapEntityBlueprint GetBlueprint(int blueprintId);
        int GetOwningTeamId(int mapEntityId);
        int GetOriginalOwningTeamId(int mapEntityId);
        int GetOwningFactionId(int mapEntityId);
        bool IsOwnedByNeutralTeam(int mapEntityId);
        ICommanderState GetStoredCommander(int mapEntityId);
        ITroopState[] GetStoredTroops(int mapEntityId);
        ITroopState[] GetStoredTroops(IMapEntity mapEntity);
        IEnumerable<TroopReference> GetGarrison(int mapEntityId);
        IEnumerable<TroopReference> GetBallistas(int mapEntityId);
        int GetRoundsLeftUntilConvert(int mapEntityId);
        int GetRoundsLeftUntilRazed(int mapEntityId);
        int GetTotalRoundsToConvert(int mapEntityId);
        int GetTotalRoundsToRaze(int mapEntityId);
        bool IsConstructingAtMaxCapacity(int mapEntityId);
        IDetails GetTownDetails(IMapEntity mapEntity, int owningTeamId);
        IDetails GetHostileTownDetails(IMapEntity mapEntity, ScoutingDetailLevel scoutingLevel, string scoutingReason = null, int idIfLocal = -1, bool canInteract = false);
        IMapEntity CreateState(MapEntityFormat format, int teamId);
        IEnumerable<IMapEntity> CreateAllStates(MapEntityFormat format);
        void AddState(IMapEntity mapEntity);
        void DisableState(int mapEntityId);
    }

    public interface ILevelFacade
    {
        LevelStartInfo StartInfo { get; }
        int Width { get; }
        int Height { get; }
        MapFormat GetMap();
        MapFormat GetMapFormat();
        IEnumerable<AdventureWinCondition> GetWinConditions();
        bool IsPointWithinMapForTravel(Vector2Int point);
        bool IsValidMoveDestination(int teamId, Vector2Int point);
        bool AreNeighboursWithValidElevationDifference(Vector2Int a, Vector2Int b);
        int GetElevation(Vector2Int point);
        int GetTravelCost(int teamId, Vector2Int point);
        int GetStaticTravelCost(int teamId, Vector2Int point);
        int[] PointsWithinReach(int teamId, Vector2Int from, int movesLeft);
        bool TryGetShortestPathToPoints(int teamId, Vector2Int from, Vector2Int[] targets, out Vector2Int pathEnd, out PathNode[] path);
        void ExplorePoint(int teamId, Vector2Int point, int range);
        void CreateExplorationForTeam(int teamId);
        void InitialTeamExploration();
        IEnumerable<SongsOfConquest.Server.Gamestate.Facade.CommanderSpawnPoint> GetSpawnPoints(SongsOfConquest.Server.Gamestate.Facade.CommanderSpawnPointType type);
        void SetRoad(Vector2Int point, int road);
        void SetDecoration(Vector2Int point, int decoration);
        void Apply();
    }

    // Research bought by a team, at a building or for the whole team.
    public class ResearchState
    {
        public int Id;
        public int OwnerId;
        public int MapEntityId = -1;
        public ResearchTypes ResearchType;
        public List<BacteriaReference> Bacterias = new List<BacteriaReference>();
    }

    public interface IResearchFacade
    {
        ResearchState Get(int researchId);
        List<ResearchState> GetGlobal(int teamId);
        bool HasGlobalResearch(ResearchTypes research, int teamId, bool includeDisabled);
        bool HasResearch(ResearchTypes[] research, int teamId, int mapEntityId, bool includeDisabled);
    }

    public interface IBacteriasFacade
    {
        IBacteriaOwner GetOwner(int ownerId, BacteriaOwnerType ownerType);
    }

    public interface IGameSaver
    {
        event Action OnGameSaved;
        Async QuickSave(AdventureGameMode gameMode);
        Async SaveAs(AdventureGameMode gameMode, string name);
    }

    // The round queue: which teams act in which turn of the round.
    public class AdventureTurnTeamData : ITurnData
    {
        public int TeamId { get; set; }
        public bool IsAlive { get; set; } = true;
        public bool IsReadyToEndTurn { get; set; }
        public bool IsCurrentlyInBattle { get; set; }
    }

    public class AdventureTurnData
    {
        public List<AdventureTurnTeamData> Teams = new List<AdventureTurnTeamData>();
    }

    public class AdventureRoundData
    {
        public int RoundNumber;
        public TurnStyle TurnStyle;
        public List<AdventureTurnData> Turns = new List<AdventureTurnData>();
        public int CurrentTurnIndex;

        public AdventureTurnData CurrentTurn => CurrentTurnIndex < Turns.Count ? Turns[CurrentTurnIndex] : new AdventureTurnData();
    }
}
