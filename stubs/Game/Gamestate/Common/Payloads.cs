// Stand-in for the adventure event payloads: plain records carried by the facade's command events.
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    public enum UpdateRoundDataAction
    {
        SetToReadyToEndTurn,
        SetToNotReadyToEndTurn,
        SetToWaitingForBattleResult,
        RemoveTeam
    }
}

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public enum LoseConditionType
    {
        None,
        WinBeforeRound,
        WinIfSurviveUntil
    }

    public class UpdateRoundDataMapping
    {
        public int TeamId;
        public UpdateRoundDataAction RoundDataAction;
    }

    public class OnRoundDataUpdated
    {
        public UpdateRoundDataMapping[] Mappings = new UpdateRoundDataMapping[0];
    }

    public class OnTurnQueueUpdatedPayload
    {
        public AdventureRoundData OldRound;
        public AdventureRoundData NewRound;
    }

    public class OnNewRoundPayload
    {
        public int RoundNumber;
    }

    public class OnMapEntityClaimedPayload
    {
        public int MapEntityId;
        public int InteractorId;
        public int NewTeamId;
        public int PreviousOwnerTeamId;
        public ClaimMapEntityAction Action;
    }

    public class OnBuildingPillagedPayload
    {
        public int EntityId;
        public int CommanderId;
        public bool NewIsPillagedState;
    }

    public class OnCommanderMovedPayload
    {
        public int CommanderId;
        public PathNode[] path = new PathNode[0];
    }

    public class OnTroopsUpdatedPayload
    {
        public int ParentId;
        public TroopParentType ParentType;
    }

    public class ResourceUpdatedPayload
    {
        public int TeamId;
    }

    public class OnMapEntityDestroyedPayload
    {
        public int MapEntityId;
    }

    public class OnAttackCancelledPayload
    {
        public int AttackingCommanderId;
        public int DefendingCommanderId;
    }

    public class OnConstructionCompletedPayload
    {
        public int EntityId;
    }

    public class OnHostMigratedPayload
    {
        public int NewHostClientId;
    }

    public class OnTeamLostPayload
    {
        public int TeamId;
        public string LoseConditionText;
        public string CustomText;
    }

    public class CommanderGainedXpPayload
    {
        public ICommanderState Commander;
        public int XpGained;
        public int LevelsGained;
        public XpSource Source;
    }

    public class MapEntityChangedPayload
    {
        public IMapEntity SelectedMapEntity;
        public IMapEntity DeselectedMapEntity;
    }

    public class ArtifactMarketUpdatedPayoad
    {
        public int MapEntityId;
        public int InteractingCommanderId;
    }

    public class OnClientSyncStateChangedPayload
    {
        public int ClientId;
        public ClientSyncState State;
    }

    public class ClientDisconnectedPayload
    {
        public int ClientId;
    }

    public class OnHostileOffersToJoinPayload
    {
        public int AttackingCommanderId;
        public int DefendingCommanderId;
        public HostileJoinType Type;
    }

    public class HostileFledPayload
    {
        public int AttackingCommanderId;
        public int DefendingCommanderId;
        public int ExperienceReward;
    }

    public enum DisconnectedTeamDecisionType
    {
        MakeAi,
        KillTeam
    }

    public class OnDisconnectedTeamDecisionMadePayload
    {
        public int TeamId;
        public DisconnectedTeamDecisionType Decision;
    }

    public class OnResearchPurchasedPayload
    {
        public int ResearchId;
        public int TeamId;
        public int MapEntityId;
    }

    public class OnCommanderRemovedPayload
    {
        public int CommanderId;
    }

    public class OnDeniedEntityInteractionPayload
    {
        public int EntityId;
        public int CommanderId;
        public string LocalizedEntityName;
        public string LocalizedMessage;
        public bool UseSmallerNotification;
    }

    public class OnSyncAdventureStateCompletePayload
    {
        public int ClientId;
    }

    public class OnTriggerPayload
    {
        public int InteractingCommanderId;
        public int InteractingCommanderTeamId;
        public int TriggerCommanderId;
        public int TriggerCommanderTeamId;
        public Vector2Int TriggerCommanderPosition;
        public int TriggerEntityId;
        public int RandomSeed;
        public TriggerExecutedCommand.TriggerSource Source;
        public TriggerData TriggerData;
    }
}
