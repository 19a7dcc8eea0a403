// Stand-in for the adventure command channel: the commands a client sends and the events raised when the state changes.
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.UpdateMapSettingsCommand;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public interface IAdventureCommands
    {
        event Action<int, bool> OnArtifactChanged;
        event Action<ArtifactMarketUpdatedPayoad> OnArtifactMarketUpdated;
        event Action<OnAttackCancelledPayload> OnAttackCancelled;
        event Action OnBattleInitiated;
        event Action<IBattleResult> OnBattleResult;
        event Action<OnBuildingPillagedPayload> OnBuildingPillaged;
        event Action<ClientDisconnectedPayload> OnClientDisconnected;
        event Action<OnClientSyncStateChangedPayload> OnClientSyncStateChanged;
        event Action<ICommandResponse> OnCommand;
        event Action<ICommanderState> OnCommanderAdded;
        event Action<ICommanderState, ICommanderState, MapFormat, int[], int[]> OnCommanderAttackInitiated;
        event Action<int, int> OnCommanderEjectedFromBuilding;
        event Action<CommanderGainedXpPayload> OnCommanderGainedXP;
        event Action<ICommanderState> OnCommanderInternalStateChanged;
        event Action<OnCommanderMovedPayload> OnCommanderMoved;
        event Action<ICommanderState> OnCommanderMovementDecreased;
        event Action<OnCommanderRemovedPayload> OnCommanderRemoved;
        event Action<int> OnCommanderRevived;
        event Action<ICommanderState, SkillReference> OnCommanderSkillAdded;
        event Action<ICommanderState, List<SkillReference>> OnCommanderSkillSelection;
        event Action<int> OnCommanderStatisticsChanged;
        event Action<int, int> OnCommanderStoredInBuilding;
        event Action<OnConstructionCompletedPayload> OnConstructionCompleted;
        event Action<int, int> OnNonAggressionPactChanged;
        event Action<OnDisconnectedTeamDecisionMadePayload> OnDisconnectedTeamDecisionMade;
        event Action OnFadeToBlack;
        event Action<OnHostMigratedPayload> OnHostMigrated;
        event Action<HostileFledPayload> OnHostileFled;
        event Action<OnHostileOffersToJoinPayload> OnHostileOffersToJoin;
        event Action<(int commanderId, int nodeId)> OnInteractionResult;
        event Action<OnMapEntityClaimedPayload> OnMapEntityClaimed;
        event Action<int> OnMapEntityCreated;
        event Action<OnMapEntityDestroyedPayload> OnMapEntityDestroyed;
        event Action<int> OnMapEntityDisabled;
        event Action<int, MapEntityClaimState> OnMapEntitySiegeStateChanged;
        event Action<MagicGateNotificationCommand.Response> OnMagicGateStatusChanged;
        event Action OnMapSettingsUpdated;
        event Action<OnNewRoundPayload> OnNewRound;
        event Action<SongsOfConquest.Client.Gamestate.OnNewTurnPayload> OnNewTurn;
        event Action<RandomEventResult> OnRandomEvent;
        event Action OnRecruitmentPoolUpdated;
        event Action<OnResearchPurchasedPayload> OnResearchPurchased;
        event Action<int, bool> OnResearchStateChanged;
        event Action<ResourceUpdatedPayload> OnResourceUpdated;
        event Action<OnRoundDataUpdated> OnRoundDataUpdated;
        event Action<int> OnTeamKilled;
        event Action<OnTeamLostPayload> OnTeamLost;
        event Action<int> OnTeamStatisticsChanged;
        event Action<OnTriggerPayload> OnTrigger;
        event Action OnTriggerSeriesCompleted;
        event Action<OnTroopsUpdatedPayload> OnTroopsUpdated;
        event Action<OnTurnQueueUpdatedPayload> OnTurnQueueUpdated;
        event Action OnTurnStyleUpdated;
        event Action<AdventureGameResult> OnWinConditionComplete;
        Action<OnSyncAdventureStateCompletePayload> OnSyncAdventureStateComplete { get; set; }

        void StartGame();
        bool CanSetReadyToEndTurn(int teamId, bool isReady);
        void SetReadyToEndTurn(int teamId, bool isReady);
        void SetNonAggressionPact(int teamId, int otherTeamId, bool keepPeace);
        void SetTurnStyle(TurnStyle turnStyle);
        void SetMapSettings(MapSettings mapSettings);
        void ToggleHumanFightForHostile(ChangeType changeType);
        void MakeDisconnectedTeamDecision(int teamId, DisconnectedTeamDecisionType decision);

        bool CanMassMoveTroops(TroopParentType sourceType, int sourceId, TroopParentType destinationType, int destinationId);
        void MassMoveTroops(TroopParentType sourceType, int sourceId, TroopParentType destinationType, int destinationId);
        void SplitTroop(int troopId, int amount, int formationIndex, int parentId, TroopParentType parentType);
        void SwapTroopPlace(int troopId, int formationIndex, int parentId, TroopParentType parentType, int otherTroopId, int otherFormationIndex, int otherParentId, TroopParentType otherParentType);
        void SwapTroops(int commanderId, int otherCommanderId);
        void AutoMergeTroops(int parentId, TroopParentType parentType);
        void RemoveTroop(int troopId);
        bool CanBuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool);
        void BuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool);
        ValidationResult CanUpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount);
        void UpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount);
        ValidationResult CanUpgradeTroopsInPool(TroopReference troop, int teamId, int mapEntityId);
        void UpgradeTroopsInPool(TroopReference troop, int teamId, int mapEntityId);

        ValidationResult CanBuyResearch(int mapEntityId, ResearchTypes research, int teamId);
        void BuyResearch(int mapEntityId, ResearchTypes research, int teamId);

        ValidationResult CanBuyArtifactFromMarket(int commanderId, int marketId, int artifactId);
        void BuyArtifactFromMarket(int commanderId, int marketId, int artifactId);
        ValidationResult CanSellArtifactToMarket(int ownerId, int marketId, int artifactId);
        void SellArtifactToMarket(int ownerId, int marketId, int artifactId);
        ValidationResult CanGiveArtifact(int ownerId, int artifactId, InventorySlot slot, int positionIndex);
        void GiveArtifact(int ownerId, int artifactId, InventorySlot slot, int positionIndex);
        ValidationResult CanRearrangeArtifact(int artifactId, InventorySlot slot, int positionIndex);
        void RearrangeArtifact(int artifactId, InventorySlot slot, int positionIndex);
        ValidationResult CanDestroyArtifact(int artifactId);
        void DestroyArtifact(int artifactId);
        ValidationResult CanDropArtifactOnGround(int artifactId, Vector2Int point);
        void DropArtifactOnGround(int artifactId, Vector2Int point);

        ValidationResult CanChangeSiege(int mapEntityId, MapEntityClaimState state);
        void ChangeSiege(int mapEntityId, MapEntityClaimState state);
        void SiegeConvert(int commanderId, int mapEntityId);
        void SiegeLoot(int commanderId, int mapEntityId);
        void SiegeOccupy(int commanderId, int mapEntityId);
        void SiegeRaze(int commanderId, int mapEntityId);
        void SetEntityIsBroken(int mapEntityId, bool isBroken);
        void SetRallyPointTownSelection(int rallyPointId, int townId);

        ValidationResult CanChoseSkillSkill(int commanderId);
        void InitiateSkillSelectionForCommander(int commanderId);
        void ChooseCommanderSkill(int commanderId, SkillReference skill);
        SongsOfConquest.Common.Economy.Cost CommanderCost { get; }
        ValidationResult CanPurchaseCommander(int mapEntityId, CommanderReference commander);
        void PurchaseCommander(int mapEntityId, CommanderReference commander);
        void UpdateSpellbookQuickbar(int commanderId, int[] quickbar);
        void CastAdventureSpell(int commanderId, SongsOfConquest.Common.Spells.ISpellDefinition spell);
        ValidationResult CanEjectCommander(int mapEntityId);
        void EjectCommander(int mapEntityId);
        void StoreCommander(int commanderId, int mapEntityId);
        void Tutor(int commanderId, int targetCommanderId);

        void Attack(int attackingCommanderId, int defendingCommanderId, AttackCommanderCommand.FightOrFlightHandling handling);
        void CancelAttack(int attackingCommanderId, int defendingCommanderId);
        void AcceptOfferToJoin(int attackingCommanderId, int joiningCommanderId);
        void DisbandJoiningHostileCommander(int attackingCommanderId, int joiningCommanderId);
        void SetAsReadyForBattle(int commanderId, BattleTroopPlacementDefinition[] placements, bool quickBattle = false);
        void AnswerWorldPopup(int commanderId, int mapEntityId, int answer);
    }
}
