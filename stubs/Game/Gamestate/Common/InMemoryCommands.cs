// Stand-in for the adventure command channel: every command is recorded, changes the in-memory state where its name says so and raises the matching events.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.UpdateMapSettingsCommand;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryAdventureCommands : IAdventureCommands
    {
        private readonly InMemoryAdventureFacade _facade;

        public InMemoryAdventureCommands(InMemoryAdventureFacade facade)
        {
            _facade = facade;
        }

        private AdventureState State => _facade.State;

        // Every command sent, in order, as "Name(arguments)".
        public List<string> SentCommands { get; } = new List<string>();

        // The price of hiring a commander, set by the start or the caller.
        public Cost CommanderCost { get; set; } = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 1000) });

        // The troop placements each commander was made ready for battle with.
        public Dictionary<int, BattleTroopPlacementDefinition[]> BattlePlacements { get; } = new Dictionary<int, BattleTroopPlacementDefinition[]>();

        public event Action<int, bool> OnArtifactChanged;
        public event Action<ArtifactMarketUpdatedPayoad> OnArtifactMarketUpdated;
        public event Action<OnAttackCancelledPayload> OnAttackCancelled;
        public event Action OnBattleInitiated;
        public event Action<IBattleResult> OnBattleResult;
        public event Action<OnBuildingPillagedPayload> OnBuildingPillaged;
        public event Action<ClientDisconnectedPayload> OnClientDisconnected;
        public event Action<OnClientSyncStateChangedPayload> OnClientSyncStateChanged;
        public event Action<ICommandResponse> OnCommand;
        public event Action<ICommanderState> OnCommanderAdded;
        public event Action<ICommanderState, ICommanderState, MapFormat, int[], int[]> OnCommanderAttackInitiated;
        public event Action<int, int> OnCommanderEjectedFromBuilding;
        public event Action<CommanderGainedXpPayload> OnCommanderGainedXP;
        public event Action<ICommanderState> OnCommanderInternalStateChanged;
        public event Action<OnCommanderMovedPayload> OnCommanderMoved;
        public event Action<ICommanderState> OnCommanderMovementDecreased;
        public event Action<OnCommanderRemovedPayload> OnCommanderRemoved;
        public event Action<int> OnCommanderRevived;
        public event Action<ICommanderState, SkillReference> OnCommanderSkillAdded;
        public event Action<ICommanderState, List<SkillReference>> OnCommanderSkillSelection;
        public event Action<int> OnCommanderStatisticsChanged;
        public event Action<int, int> OnCommanderStoredInBuilding;
        public event Action<OnConstructionCompletedPayload> OnConstructionCompleted;
        public event Action<int, int> OnNonAggressionPactChanged;
        public event Action<OnDisconnectedTeamDecisionMadePayload> OnDisconnectedTeamDecisionMade;
        public event Action OnFadeToBlack;
        public event Action<OnHostMigratedPayload> OnHostMigrated;
        public event Action<HostileFledPayload> OnHostileFled;
        public event Action<OnHostileOffersToJoinPayload> OnHostileOffersToJoin;
        public event Action<(int commanderId, int nodeId)> OnInteractionResult;
        public event Action<OnMapEntityClaimedPayload> OnMapEntityClaimed;
        public event Action<int> OnMapEntityCreated;
        public event Action<OnMapEntityDestroyedPayload> OnMapEntityDestroyed;
        public event Action<int> OnMapEntityDisabled;
        public event Action<int, MapEntityClaimState> OnMapEntitySiegeStateChanged;
        public event Action<MagicGateNotificationCommand.Response> OnMagicGateStatusChanged;
        public event Action OnMapSettingsUpdated;
        public event Action<OnNewRoundPayload> OnNewRound;
        public event Action<OnNewTurnPayload> OnNewTurn;
        public event Action<RandomEventResult> OnRandomEvent;
        public event Action OnRecruitmentPoolUpdated;
        public event Action<OnResearchPurchasedPayload> OnResearchPurchased;
        public event Action<int, bool> OnResearchStateChanged;
        public event Action<ResourceUpdatedPayload> OnResourceUpdated;
        public event Action<OnRoundDataUpdated> OnRoundDataUpdated;
        public event Action<int> OnTeamKilled;
        public event Action<OnTeamLostPayload> OnTeamLost;
        public event Action<int> OnTeamStatisticsChanged;
        public event Action<OnTriggerPayload> OnTrigger;
        public event Action OnTriggerSeriesCompleted;
        public event Action<OnTroopsUpdatedPayload> OnTroopsUpdated;
        public event Action<OnTurnQueueUpdatedPayload> OnTurnQueueUpdated;
        public event Action OnTurnStyleUpdated;
        public event Action<AdventureGameResult> OnWinConditionComplete;
        public Action<OnSyncAdventureStateCompletePayload> OnSyncAdventureStateComplete { get; set; }

        public void Record(string name, params object[] arguments)
        {
            SentCommands.Add($"{name}({string.Join(", ", arguments)})");
        }

        // Turns and rounds.

        public void StartGame()
        {
            Record(nameof(StartGame));
            _facade.IsGameStarted = true;
            if (State.Round.Turns.Count == 0)
            {
                State.Round = _facade.CreateRoundData(State.TurnStyle);
            }
            RefillMoves();
            OnNewRound?.Invoke(new OnNewRoundPayload { RoundNumber = State.Round.RoundNumber });
            _facade.TeamsState.FollowTurn();
            OnNewTurn?.Invoke(new OnNewTurnPayload { NewTurn = State.Round.CurrentTurn, RoundNumber = State.Round.RoundNumber });
        }

        public bool CanSetReadyToEndTurn(int teamId, bool isReady)
        {
            var turnData = State.Round.CurrentTurn.Teams.FirstOrDefault(t => t.TeamId == teamId);
            return turnData != null && turnData.IsAlive && !turnData.IsCurrentlyInBattle && turnData.IsReadyToEndTurn != isReady;
        }

        // The team keeps (or ends) a non-aggression pact towards the other team.
        public void SetNonAggressionPact(int teamId, int otherTeamId, bool keepPeace)
        {
            Record(nameof(SetNonAggressionPact), teamId, otherTeamId, keepPeace);
            if (teamId == otherTeamId || _facade.TeamsState.Find(otherTeamId) == null)
            {
                return;
            }
            if (keepPeace ? _facade.TeamsState.NonAggressionPacts.Add((teamId, otherTeamId)) : _facade.TeamsState.NonAggressionPacts.Remove((teamId, otherTeamId)))
            {
                OnNonAggressionPactChanged?.Invoke(teamId, otherTeamId);
            }
        }

        // Marks the team (not) ready; once every team of the current turn is ready the queue moves on.
        public void SetReadyToEndTurn(int teamId, bool isReady)
        {
            Record(nameof(SetReadyToEndTurn), teamId, isReady);
            var turnData = State.Round.CurrentTurn.Teams.FirstOrDefault(t => t.TeamId == teamId);
            if (turnData == null)
            {
                return;
            }
            turnData.IsReadyToEndTurn = isReady;
            RaiseRoundDataUpdated(teamId, isReady ? UpdateRoundDataAction.SetToReadyToEndTurn : UpdateRoundDataAction.SetToNotReadyToEndTurn);
            if (State.Round.CurrentTurn.Teams.Where(t => t.IsAlive).All(t => t.IsReadyToEndTurn))
            {
                AdvanceTurn();
            }
        }

        private void AdvanceTurn()
        {
            var oldRound = Snapshot(State.Round);
            var round = State.Round;
            CountTurnEndedAsDead(round.CurrentTurn);
            round.CurrentTurnIndex++;
            bool newRound = round.CurrentTurnIndex >= round.Turns.Count;
            if (newRound)
            {
                round.RoundNumber++;
                round.CurrentTurnIndex = 0;
                foreach (var teamData in round.Turns.SelectMany(t => t.Teams))
                {
                    teamData.IsReadyToEndTurn = false;
                    teamData.IsAlive = _facade.TeamsState.Find(teamData.TeamId)?.IsAlive ?? false;
                }
                RefillMoves();
                PayIncome();
                SpendSiegeRound();
            }
            OnTurnQueueUpdated?.Invoke(new OnTurnQueueUpdatedPayload { OldRound = oldRound, NewRound = round });
            if (newRound)
            {
                OnNewRound?.Invoke(new OnNewRoundPayload { RoundNumber = round.RoundNumber });
            }
            _facade.TeamsState.FollowTurn();
            OnNewTurn?.Invoke(new OnNewTurnPayload { NewTurn = round.CurrentTurn, RoundNumber = round.RoundNumber });
        }

        // The teams whose turn ends count it for their fallen commanders: once one turn is ended the commander may be revived, and each
        // such turn takes a round off its wait to be revived for free (the plainest reading of the rounds the client shows counting down).
        private void CountTurnEndedAsDead(AdventureTurnData turn)
        {
            foreach (var commander in State.Commanders.Where(c => !c.IsAlive && turn.Teams.Any(t => t.TeamId == c.TeamId)))
            {
                commander.TurnsEndedAsDead++;
                commander.RoundsUntilRevival = Math.Max(0, commander.RoundsUntilRevival - 1);
                commander.ReviveCost = commander.RoundsUntilRevival > 0 ? commander.ReviveCost : 0;
            }
        }

        // A round passes for each town being razed or converted: once its rounds are spent, a razed town is gone and a converted one is its
        // claimer's in full.
        private void SpendSiegeRound()
        {
            var entities = _facade.MapEntitiesState;
            foreach (var (id, state) in entities.SiegeStates.Where(x => x.Value == MapEntityClaimState.Raze || x.Value == MapEntityClaimState.Convert).ToList())
            {
                entities.RoundsSpent[id] = entities.RoundsSpent.GetValueOrDefault(id) + 1;
                if (entities.RoundsSpent[id] < (state == MapEntityClaimState.Raze ? entities.GetTotalRoundsToRaze(id) : entities.GetTotalRoundsToConvert(id)))
                {
                    continue;
                }
                if (state == MapEntityClaimState.Raze)
                {
                    entities.SiegeStates.Remove(id);
                    entities.GetChildEntities(id).ToList().ForEach(child => entities.RemoveState(child.Id));
                    entities.RemoveState(id);
                }
                else
                {
                    entities.SetSiegeState(id, MapEntityClaimState.Claimed);
                    OnMapEntitySiegeStateChanged?.Invoke(id, MapEntityClaimState.Claimed);
                }
            }
        }

        // A new day pays each team the income of what it holds.
        private void PayIncome()
        {
            foreach (var team in State.Teams.Where(t => t.IsAlive))
            {
                foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
                {
                    team.ResourcesState.GetResource(type).Amount += _facade.Teams.GetIncome(team.Id, type).Amount;
                }
                OnResourceUpdated?.Invoke(new ResourceUpdatedPayload { TeamId = team.Id });
            }
        }

        // A new day refills the commanders' moves and adds their essence income to their wallets.
        private void RefillMoves()
        {
            foreach (var commander in State.Commanders.Where(c => c.IsAlive))
            {
                commander.MovesLeft = commander.StatsState.Movement.GetValue();
                foreach (var income in commander.EssenceIncome.Where(x => x.Value > 0))
                {
                    commander.EssenceWallet.Add(income.Key, income.Value);
                }
                if (commander.EssenceIncome.Values.Any(x => x > 0))
                {
                    OnCommanderInternalStateChanged?.Invoke(commander);
                }
            }
        }

        private static AdventureRoundData Snapshot(AdventureRoundData round)
        {
            var copy = new AdventureRoundData { RoundNumber = round.RoundNumber, TurnStyle = round.TurnStyle, CurrentTurnIndex = round.CurrentTurnIndex };
            foreach (var turn in round.Turns)
            {
                var turnCopy = new AdventureTurnData();
                turnCopy.Teams.AddRange(turn.Teams.Select(t => new AdventureTurnTeamData { TeamId = t.TeamId, IsAlive = t.IsAlive, IsReadyToEndTurn = t.IsReadyToEndTurn, IsCurrentlyInBattle = t.IsCurrentlyInBattle }));
                copy.Turns.Add(turnCopy);
            }
            return copy;
        }

        private void RaiseRoundDataUpdated(int teamId, UpdateRoundDataAction action)
        {
            OnRoundDataUpdated?.Invoke(new OnRoundDataUpdated { Mappings = new[] { new UpdateRoundDataMapping { TeamId = teamId, RoundDataAction = action } } });
        }

        public void SetTurnStyle(TurnStyle turnStyle)
        {
            Record(nameof(SetTurnStyle), turnStyle);
            var oldRound = Snapshot(State.Round);
            var round = _facade.CreateRoundData(turnStyle);
            State.Round = round;
            OnTurnStyleUpdated?.Invoke();
            OnTurnQueueUpdated?.Invoke(new OnTurnQueueUpdatedPayload { OldRound = oldRound, NewRound = round });
        }

        public void SetMapSettings(MapSettings mapSettings)
        {
            Record(nameof(SetMapSettings));
            _facade.MapSettings = mapSettings;
            OnMapSettingsUpdated?.Invoke();
        }

        public void ToggleHumanFightForHostile(ChangeType changeType)
        {
            Record(nameof(ToggleHumanFightForHostile), changeType);
            if (_facade.MapSettings != null)
            {
                _facade.MapSettings.HumansFightForHostiles = !_facade.MapSettings.HumansFightForHostiles;
            }
            OnMapSettingsUpdated?.Invoke();
        }

        // A client left the game: its teams no longer name it, and the clients hear of it.
        public void ClientDisconnected(int clientId)
        {
            foreach (var team in State.Teams.Where(t => t.ClientId == clientId))
            {
                team.ClientId = -1;
            }
            OnClientDisconnected?.Invoke(new ClientDisconnectedPayload { ClientId = clientId });
        }

        public void MakeDisconnectedTeamDecision(int teamId, DisconnectedTeamDecisionType decision)
        {
            Record(nameof(MakeDisconnectedTeamDecision), teamId, decision);
            var team = _facade.TeamsState.Find(teamId);
            if (team != null)
            {
                if (decision == DisconnectedTeamDecisionType.KillTeam)
                {
                    KillTeam(team);
                }
                else
                {
                    team.AiMode = AiMode.ComputerPlayer;
                }
            }
            OnDisconnectedTeamDecisionMade?.Invoke(new OnDisconnectedTeamDecisionMadePayload { TeamId = teamId, Decision = decision });
        }

        // The team leaves the round: it has lost.
        public void RemoveTeam(int teamId)
        {
            var team = _facade.TeamsState.Find(teamId);
            if (team != null && team.IsAlive)
            {
                KillTeam(team);
            }
        }

        // The commander falls and waits to be revived: for the rounds of the config's wielders.roundsUntilRevival (the client's default,
        // five, unless set) a revival costs the gold of a hire, then it is free.
        public void KillCommander(int commanderId)
        {
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander != null && commander.IsAlive)
            {
                commander.IsAlive = false;
                commander.TurnsEndedAsDead = 0;
                commander.RoundsUntilRevival = Zenject.ProjectContext.Instance.Container.TryResolve<Fennelia.GameConfig.IGameConfig>()?.GetValue("wielders.roundsUntilRevival", 5) ?? 5;
                commander.ReviveCost = CommanderCost.GetAmount(ResourceType.Gold);
                OnCommanderInternalStateChanged?.Invoke(commander);
            }
        }

        public void RaiseMapEntityDestroyed(int mapEntityId)
        {
            OnMapEntityDestroyed?.Invoke(new OnMapEntityDestroyedPayload { MapEntityId = mapEntityId });
        }

        private void KillTeam(TeamState team)
        {
            team.IsAlive = false;
            foreach (var teamData in State.Round.Turns.SelectMany(t => t.Teams).Where(t => t.TeamId == team.Id))
            {
                teamData.IsAlive = false;
            }
            OnTeamKilled?.Invoke(team.Id);
            OnTeamLost?.Invoke(new OnTeamLostPayload { TeamId = team.Id, LoseConditionText = string.Empty, CustomText = string.Empty });
        }

        // Troops.

        private void RaiseTroopsUpdated(int parentId, TroopParentType parentType)
        {
            if (parentType != TroopParentType.Commander && _facade.MapEntities.Get(parentId)?.GetComponent<ITroopStorageComponent>() is TroopStorageComponent storage)
            {
                storage.SetTroops(_facade.TroopsState.GetForMapEntity(parentId).Select(t => t.Id));
            }
            OnTroopsUpdated?.Invoke(new OnTroopsUpdatedPayload { ParentId = parentId, ParentType = parentType });
        }

        public bool CanMassMoveTroops(TroopParentType sourceType, int sourceId, TroopParentType destinationType, int destinationId)
        {
            var moving = _facade.TroopsState.GetChildren(sourceId, sourceType).Select(t => new TroopReference(t.Reference, t.Stats.Size)).ToArray();
            return moving.Length > 0 && _facade.TroopsState.GetShallowTroopInventory(destinationId, destinationType, moving).HasRoom;
        }

        public void MassMoveTroops(TroopParentType sourceType, int sourceId, TroopParentType destinationType, int destinationId)
        {
            Record(nameof(MassMoveTroops), sourceType, sourceId, destinationType, destinationId);
            foreach (var troop in _facade.TroopsState.GetChildren(sourceId, sourceType).ToList())
            {
                MoveTroop(troop, destinationId, destinationType);
            }
            RaiseTroopsUpdated(sourceId, sourceType);
            RaiseTroopsUpdated(destinationId, destinationType);
        }

        // Moves a stack under another parent, merging it into a stack of the same kind there if there is one.
        private void MoveTroop(TroopState troop, int parentId, TroopParentType parentType)
        {
            var same = _facade.TroopsState.GetChildren(parentId, parentType).FirstOrDefault(t => t.Reference.IsSameKind(troop.Reference));
            if (same != null)
            {
                same.Stats.Size += troop.Stats.Size;
                State.Troops.Remove(troop);
                return;
            }
            troop.FormationIndex = _facade.GetFirstEmptyFormationIndex(parentId, parentType);
            troop.ParentId = parentId;
            troop.ParentType = parentType;
            troop.TeamId = _facade.GetOwningTeam(parentId, parentType);
        }

        public void SplitTroop(int troopId, int amount, int formationIndex, int parentId, TroopParentType parentType)
        {
            Record(nameof(SplitTroop), troopId, amount, formationIndex, parentId, parentType);
            var troop = _facade.TroopsState.Find(troopId);
            if (troop == null || amount <= 0 || amount > troop.Stats.Size)
            {
                return;
            }
            // Into a stack of its kind in that slot, else a new stack there; the whole stack moved leaves its slot empty.
            var same = _facade.TroopsState.GetChildren(parentId, parentType).FirstOrDefault(t => t != troop && t.FormationIndex == formationIndex && t.Reference.IsSameKind(troop.Reference));
            troop.Stats.Size -= amount;
            if (same != null)
            {
                same.Stats.Size += amount;
            }
            else
            {
                _facade.TroopsState.Create(troop.Reference, amount, parentId, parentType, formationIndex);
            }
            if (troop.Stats.Size == 0)
            {
                State.Troops.Remove(troop);
            }
            RaiseTroopsUpdated(troop.ParentId, troop.ParentType);
            RaiseTroopsUpdated(parentId, parentType);
        }

        public void SwapTroopPlace(int troopId, int formationIndex, int parentId, TroopParentType parentType, int otherTroopId, int otherFormationIndex, int otherParentId, TroopParentType otherParentType)
        {
            Record(nameof(SwapTroopPlace), troopId, formationIndex, parentId, parentType, otherTroopId, otherFormationIndex, otherParentId, otherParentType);
            var troop = _facade.TroopsState.Find(troopId);
            var other = _facade.TroopsState.Find(otherTroopId);
            if (troop != null)
            {
                troop.ParentId = otherParentId;
                troop.ParentType = otherParentType;
                troop.FormationIndex = otherFormationIndex;
                troop.TeamId = _facade.GetOwningTeam(otherParentId, otherParentType);
            }
            if (other != null)
            {
                other.ParentId = parentId;
                other.ParentType = parentType;
                other.FormationIndex = formationIndex;
                other.TeamId = _facade.GetOwningTeam(parentId, parentType);
            }
            RaiseTroopsUpdated(parentId, parentType);
            RaiseTroopsUpdated(otherParentId, otherParentType);
        }

        public void SwapTroops(int commanderId, int otherCommanderId)
        {
            Record(nameof(SwapTroops), commanderId, otherCommanderId);
            var first = _facade.TroopsState.GetChildren(commanderId, TroopParentType.Commander).ToList();
            var second = _facade.TroopsState.GetChildren(otherCommanderId, TroopParentType.Commander).ToList();
            foreach (var troop in first)
            {
                troop.ParentId = otherCommanderId;
                troop.TeamId = _facade.GetOwningTeam(otherCommanderId, TroopParentType.Commander);
            }
            foreach (var troop in second)
            {
                troop.ParentId = commanderId;
                troop.TeamId = _facade.GetOwningTeam(commanderId, TroopParentType.Commander);
            }
            RaiseTroopsUpdated(commanderId, TroopParentType.Commander);
            RaiseTroopsUpdated(otherCommanderId, TroopParentType.Commander);
        }

        public void AutoMergeTroops(int parentId, TroopParentType parentType)
        {
            Record(nameof(AutoMergeTroops), parentId, parentType);
            var troops = _facade.TroopsState.GetChildren(parentId, parentType).ToList();
            foreach (var troop in troops)
            {
                if (!State.Troops.Contains(troop))
                {
                    continue;
                }
                foreach (var other in troops.Where(t => t != troop && State.Troops.Contains(t) && t.Reference.IsSameKind(troop.Reference)).ToList())
                {
                    int max = troop.Stats.MaxTroopSize.GetValue();
                    int room = max > 0 ? max - troop.Stats.Size : other.Stats.Size;
                    int moved = Math.Min(room, other.Stats.Size);
                    troop.Stats.Size += moved;
                    other.Stats.Size -= moved;
                    if (other.Stats.Size <= 0)
                    {
                        State.Troops.Remove(other);
                    }
                }
            }
            RaiseTroopsUpdated(parentId, parentType);
        }

        public void RemoveTroop(int troopId)
        {
            Record(nameof(RemoveTroop), troopId);
            var troop = _facade.TroopsState.Find(troopId);
            if (troop != null)
            {
                State.Troops.Remove(troop);
                RaiseTroopsUpdated(troop.ParentId, troop.ParentType);
            }
        }

        public bool CanBuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool)
        {
            var team = _facade.TeamsState.Find(_facade.GetOwningTeam(parentId, parentType));
            if (team == null || troops == null || troops.Length == 0 || !_facade.TroopsState.GetShallowTroopInventory(parentId, parentType, troops).HasRoom)
            {
                return false;
            }
            return troops.All(t => team.ResourcesState.CanAffordCost(_facade.TroopsState.GetTotalPurchaseCost(t, recruitmentPool, team, t.Size)));
        }

        public void BuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool)
        {
            Record(nameof(BuyTroops), parentId, parentType, string.Join(" ", troops ?? new TroopReference[0]));
            if (!CanBuyTroops(parentId, parentType, troops, recruitmentPool))
            {
                return;
            }
            var team = _facade.TeamsState.Find(_facade.GetOwningTeam(parentId, parentType));
            foreach (var reference in troops)
            {
                team.ResourcesState.Spend(_facade.TroopsState.GetTotalPurchaseCost(reference, recruitmentPool, team, reference.Size));
                if (recruitmentPool is RecruitmentPoolComponent pool)
                {
                    pool.Available[(reference.FactionIndex, reference.UnitIndex, reference.UpgradeType)] = pool.GetAvailableTroops(reference) - reference.Size;
                }
                var same = _facade.TroopsState.GetChildren(parentId, parentType).FirstOrDefault(t => t.Reference.IsSameKind(reference));
                if (same != null)
                {
                    same.Stats.Size += reference.Size;
                }
                else
                {
                    _facade.TroopsState.Create(reference, reference.Size, parentId, parentType);
                }
            }
            RaiseTroopsUpdated(parentId, parentType);
            OnResourceUpdated?.Invoke(new ResourceUpdatedPayload { TeamId = team.Id });
            OnRecruitmentPoolUpdated?.Invoke();
        }

        public ValidationResult CanUpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount)
        {
            amount = WholeStackIfNegative(troopId, amount);
            var troop = _facade.TroopsState.Find(troopId);
            if (troop == null || amount <= 0 || amount > troop.Stats.Size)
            {
                return ValidationResult.Fail(ValidationResult.NOT_ENOUGH_TROOPS);
            }
            if (upgradeType <= troop.Reference.UpgradeType)
            {
                return ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
            }
            return _facade.TeamsState.Find(troop.TeamId).ResourcesState.CanAffordCost(UpgradeCost(troop, upgradeType, recruitmentPool, amount))
                ? ValidationResult.Succeed()
                : ValidationResult.Fail(ValidationResult.NOT_ENOUGH_RESOURCES);
        }

        // The difference between the target and current unit's cost, for that many, at the pool's price.
        private Cost UpgradeCost(ITroopState troop, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount)
        {
            Cost cost = _facade.FactionLookup.GetBaseTroopUpgradeCost(troop.Reference, amount, upgradeType);
            cost.Multiply(recruitmentPool?.UnitCostMultiplier ?? 1f);
            return cost;
        }

        // A negative amount is the whole stack.
        private int WholeStackIfNegative(int troopId, int amount)
        {
            return amount < 0 ? _facade.TroopsState.Find(troopId)?.Stats.Size ?? amount : amount;
        }

        public void UpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount)
        {
            Record(nameof(UpgradeTroops), troopId, upgradeType, amount);
            amount = WholeStackIfNegative(troopId, amount);
            if (!CanUpgradeTroops(troopId, upgradeType, recruitmentPool, amount).success)
            {
                return;
            }
            var troop = _facade.TroopsState.Find(troopId);
            _facade.TeamsState.Find(troop.TeamId).ResourcesState.Spend(UpgradeCost(troop, upgradeType, recruitmentPool, amount));
            var upgraded = new TroopReference(troop.Reference.FactionIndex, troop.Reference.UnitIndex, amount, upgradeType);
            if (amount == troop.Stats.Size)
            {
                troop.Reference = upgraded;
                troop.Stats.MaxTroopSize.Value = _facade.TroopsState.GetMaxTroopSize(upgraded);
            }
            else
            {
                troop.Stats.Size -= amount;
                _facade.TroopsState.Create(upgraded, amount, troop.ParentId, troop.ParentType);
            }
            RaiseTroopsUpdated(troop.ParentId, troop.ParentType);
        }

        public ValidationResult CanUpgradeTroopsInPool(TroopReference troop, int teamId, int mapEntityId)
        {
            // The pool's troops move up one upgrade, which their unit must have.
            return troop.Size > 0 && _facade.TeamsState.Find(teamId) != null && _facade.FactionLookup.GetUnit(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType + 1) != null
                ? ValidationResult.Succeed()
                : ValidationResult.Fail(ValidationResult.NOT_ENOUGH_TROOPS);
        }

        public void UpgradeTroopsInPool(TroopReference troop, int teamId, int mapEntityId)
        {
            Record(nameof(UpgradeTroopsInPool), troop, teamId, mapEntityId);
            var team = _facade.TeamsState.Find(teamId);
            Cost cost = _facade.FactionLookup.GetBaseTroopUpgradeCostInPool(troop, troop.UpgradeType + 1);
            if (!CanUpgradeTroopsInPool(troop, teamId, mapEntityId).success || !team.ResourcesState.CanAffordCost(cost)
                || !(_facade.MapEntitiesState.Get(mapEntityId).GetComponent<IRecruitmentPoolComponent>() is RecruitmentPoolComponent pool))
            {
                return;
            }
            // The pool's troops of this kind move up one upgrade, for the team's gold.
            team.ResourcesState.Spend(cost);
            pool.Available[(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType)] = pool.GetAvailableTroops(troop) - troop.Size;
            pool.Available[(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType + 1)] = pool.GetAvailableTroops(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType + 1) + troop.Size;
            OnResourceUpdated?.Invoke(new ResourceUpdatedPayload { TeamId = teamId });
            OnRecruitmentPoolUpdated?.Invoke();
        }

        // Research.

        public ValidationResult CanBuyResearch(int mapEntityId, ResearchTypes research, int teamId)
        {
            if (_facade.TeamsState.Find(teamId) == null)
            {
                return ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
            }
            if (_facade.ResearchState.HasResearch(new[] { research }, teamId, mapEntityId, true))
            {
                return ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
            }
            return _facade.TeamsState.Find(teamId).ResourcesState.CanAffordCost(ResearchCost(research))
                ? ValidationResult.Succeed()
                : ValidationResult.Fail(ValidationResult.NOT_ENOUGH_RESOURCES);
        }

        // The price of the research, as the research stacks of the buildings offer it.
        private Cost ResearchCost(ResearchTypes research)
        {
            return _facade.MapEntitiesState.Blueprints.Values.Select(b => b.GetComponentBlueprint<ActionProviderComponent>()).Where(c => c != null)
                .SelectMany(c => c.ActionProviders.OfType<BuyResearchActionProvider>()).SelectMany(p => p.Categories).SelectMany(c => c.Stacks)
                .SelectMany(s => s.Definitions).FirstOrDefault(d => d.ResearchType == research)?.Requirements.Cost;
        }

        public void BuyResearch(int mapEntityId, ResearchTypes research, int teamId)
        {
            Record(nameof(BuyResearch), mapEntityId, research, teamId);
            if (!CanBuyResearch(mapEntityId, research, teamId).success)
            {
                return;
            }
            _facade.TeamsState.Find(teamId).ResourcesState.Spend(ResearchCost(research));
            OnResourceUpdated?.Invoke(new ResourceUpdatedPayload { TeamId = teamId });
            var state = _facade.ResearchState.Add(teamId, mapEntityId, research);
            OnResearchPurchased?.Invoke(new OnResearchPurchasedPayload { ResearchId = state.Id, TeamId = teamId, MapEntityId = mapEntityId });
            OnResearchStateChanged?.Invoke(state.Id, true);
        }

        // Artifacts: recorded and announced; buying and selling move the artifact between the market's stock and the commander and pay its market price.

        public ValidationResult CanBuyArtifactFromMarket(int commanderId, int marketId, int artifactId)
        {
            return _facade.CommandersState.Find(commanderId) != null ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.PURCHASER_ISNT_COMMANDER);
        }

        public void BuyArtifactFromMarket(int commanderId, int marketId, int artifactId)
        {
            Record(nameof(BuyArtifactFromMarket), commanderId, marketId, artifactId);
            IArtifactState artifact = _facade.Artifacts.Get(artifactId);
            if (!_facade.TeamsState.Find(_facade.CommandersState.Find(commanderId).TeamId).ResourcesState.Spend(_facade.Artifacts.GetArtifactMarketBuyCost(artifact, _facade.CommandersState.Find(commanderId))))
            {
                return;
            }
            artifact.OwnerId = commanderId;
            artifact.EquippedInSlot = InventorySlot.Backpack;
            _facade.MapEntities.Get(marketId)?.GetComponent<ArtifactMarketComponent>()?.ArtifactsForSale.Remove(artifactId);
            OnArtifactChanged?.Invoke(artifactId, true);
            OnArtifactMarketUpdated?.Invoke(new ArtifactMarketUpdatedPayoad { MapEntityId = marketId, InteractingCommanderId = commanderId });
        }

        public ValidationResult CanSellArtifactToMarket(int ownerId, int marketId, int artifactId)
        {
            return _facade.CommandersState.Find(ownerId) != null ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.PURCHASER_ISNT_COMMANDER);
        }

        public void SellArtifactToMarket(int ownerId, int marketId, int artifactId)
        {
            Record(nameof(SellArtifactToMarket), ownerId, marketId, artifactId);
            IArtifactState artifact = _facade.Artifacts.Get(artifactId);
            foreach (Cost.CostEntry entry in _facade.Artifacts.GetArtifactMarketSellValue(artifact.Type).CostEntries)
            {
                _facade.TeamsState.Find(_facade.CommandersState.Find(ownerId).TeamId).ResourcesState.GetResource(entry.Type).Amount += entry.Amount;
            }
            artifact.OwnerId = -1;
            artifact.MarketSellerTeamId = _facade.CommandersState.Find(ownerId).TeamId;
            _facade.MapEntities.Get(marketId)?.GetComponent<ArtifactMarketComponent>()?.ArtifactsForSale.Add(artifactId);
            OnArtifactChanged?.Invoke(artifactId, false);
            OnArtifactMarketUpdated?.Invoke(new ArtifactMarketUpdatedPayoad { MapEntityId = marketId, InteractingCommanderId = ownerId });
        }

        public ValidationResult CanGiveArtifact(int ownerId, int artifactId, InventorySlot slot, int positionIndex)
        {
            return _facade.CommandersState.Find(ownerId) != null ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
        }

        public void GiveArtifact(int ownerId, int artifactId, InventorySlot slot, int positionIndex)
        {
            Record(nameof(GiveArtifact), ownerId, artifactId, slot, positionIndex);
            new SongsOfConquest.Common.Artifacts.ArtifactInventory(_facade.Artifacts, null, null).TryGive(ownerId, artifactId, slot, positionIndex);
            OnArtifactChanged?.Invoke(artifactId, true);
        }

        public ValidationResult CanRearrangeArtifact(int artifactId, InventorySlot slot, int positionIndex)
        {
            return ValidationResult.Succeed();
        }

        public void RearrangeArtifact(int artifactId, InventorySlot slot, int positionIndex)
        {
            Record(nameof(RearrangeArtifact), artifactId, slot, positionIndex);
            new SongsOfConquest.Common.Artifacts.ArtifactInventory(_facade.Artifacts, null, null).TryMove(_facade.Artifacts.Get(artifactId).OwnerId, artifactId, slot, positionIndex);
            OnArtifactChanged?.Invoke(artifactId, true);
        }

        public ValidationResult CanDestroyArtifact(int artifactId)
        {
            return ValidationResult.Succeed();
        }

        public void DestroyArtifact(int artifactId)
        {
            Record(nameof(DestroyArtifact), artifactId);
            _facade.Artifacts.Remove(artifactId);
            OnArtifactChanged?.Invoke(artifactId, false);
        }

        public ValidationResult CanDropArtifactOnGround(int artifactId, Vector2Int point)
        {
            return _facade.LevelState.IsPointWithinMapForTravel(point) ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
        }

        public void DropArtifactOnGround(int artifactId, Vector2Int point)
        {
            Record(nameof(DropArtifactOnGround), artifactId, point);
            // The artifact leaves its owner and lies on the map as a pickup at that point.
            _facade.Artifacts.Get(artifactId).OwnerId = -1;
            _facade.MapEntities.AddState(_facade.MapEntities.CreateState(new MapEntityFormat((byte)point.x, (byte)point.y, EnginePlayer.AdventureContent.ArtifactPickupId), -1));
            OnArtifactChanged?.Invoke(artifactId, false);
        }

        // Sieges and map entities.

        public ValidationResult CanChangeSiege(int mapEntityId, MapEntityClaimState state)
        {
            return _facade.MapEntitiesState.Exists(mapEntityId) ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.MAP_ENTITY_NOT_FOUND);
        }

        public void ChangeSiege(int mapEntityId, MapEntityClaimState state)
        {
            Record(nameof(ChangeSiege), mapEntityId, state);
            _facade.MapEntitiesState.SetSiegeState(mapEntityId, state);
            OnMapEntitySiegeStateChanged?.Invoke(mapEntityId, state);
        }

        // A siege's choice gives the entity to the sieger's team, under that siege state (razing or converting takes its rounds).
        public void SiegeConvert(int commanderId, int mapEntityId)
        {
            Record(nameof(SiegeConvert), commanderId, mapEntityId);
            Siege(commanderId, mapEntityId, MapEntityClaimState.Converting, ClaimMapEntityAction.Convert);
        }

        public void SiegeOccupy(int commanderId, int mapEntityId)
        {
            Record(nameof(SiegeOccupy), commanderId, mapEntityId);
            Siege(commanderId, mapEntityId, MapEntityClaimState.Occupying, ClaimMapEntityAction.Occupy);
        }

        public void SiegeRaze(int commanderId, int mapEntityId)
        {
            Record(nameof(SiegeRaze), commanderId, mapEntityId);
            Siege(commanderId, mapEntityId, MapEntityClaimState.Razing, ClaimMapEntityAction.Raze);
        }

        private void Siege(int commanderId, int mapEntityId, MapEntityClaimState state, ClaimMapEntityAction action)
        {
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander != null && _facade.MapEntitiesState.Exists(mapEntityId))
            {
                _facade.MapEntitiesState.SetOwner(mapEntityId, commander.TeamId, commanderId, action);
            }
            ChangeSiege(mapEntityId, state);
        }

        public void SiegeLoot(int commanderId, int mapEntityId)
        {
            Record(nameof(SiegeLoot), commanderId, mapEntityId);
            Pillage(mapEntityId, commanderId, true);
        }

        public void SetEntityIsBroken(int mapEntityId, bool isBroken)
        {
            Record(nameof(SetEntityIsBroken), mapEntityId, isBroken);
            Pillage(mapEntityId, -1, isBroken);
        }

        // A looted or broken entity is pillaged; one that can be broken (a town) shows it broken, its rubble in place of its buildings.
        private void Pillage(int mapEntityId, int commanderId, bool isPillaged)
        {
            _facade.MapEntitiesState.SetPillaged(mapEntityId, isPillaged);
            (_facade.MapEntities.Get(mapEntityId)?.GetComponent<IIsBrokenComponent>() as EntityIsBroken)?.SetIsBroken(isPillaged);
            OnBuildingPillaged?.Invoke(new OnBuildingPillagedPayload { EntityId = mapEntityId, CommanderId = commanderId, NewIsPillagedState = isPillaged });
        }

        public void SetRallyPointTownSelection(int rallyPointId, int townId)
        {
            Record(nameof(SetRallyPointTownSelection), rallyPointId, townId);
            _facade.MapEntitiesState.RallyPointTowns[rallyPointId] = townId;
            OnRecruitmentPoolUpdated?.Invoke();
        }

        // Commanders.

        public ValidationResult CanChoseSkillSkill(int commanderId)
        {
            var commander = _facade.CommandersState.Find(commanderId);
            return commander != null && commander.UnspentSkillPoints > 0 ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
        }

        public void InitiateSkillSelectionForCommander(int commanderId)
        {
            Record(nameof(InitiateSkillSelectionForCommander), commanderId);
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander != null && commander.UnspentSkillPoints > 0)
            {
                OnCommanderSkillSelection?.Invoke(commander, commander.SkillChoices.ToList());
            }
        }

        public void ChooseCommanderSkill(int commanderId, SkillReference skill)
        {
            Record(nameof(ChooseCommanderSkill), commanderId, skill);
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander == null || commander.UnspentSkillPoints <= 0)
            {
                return;
            }
            commander.UnspentSkillPoints--;
            AddSkill(commander, skill);
        }

        // The commander takes the skill (at its level) without a skill point.
        public void AddSkill(CommanderState commander, SkillReference skill)
        {
            commander.Skills.Add(skill);
            OnCommanderSkillAdded?.Invoke(commander, skill);
            OnCommanderInternalStateChanged?.Invoke(commander);
        }

        // A commander no team fields, hired by the team that holds the entity while it has room under its cap and the price; or the team's
        // own fallen commander, revived there for its revive cost once the team has ended a turn since its fall (else too soon to revive).
        public ValidationResult CanPurchaseCommander(int mapEntityId, CommanderReference reference)
        {
            var team = _facade.TeamsState.Find(_facade.MapEntities.GetOwningTeamId(mapEntityId));
            var fallen = team == null ? null : FindFallen(team.Id, reference);
            if (fallen != null && _facade.MapEntities.Get(mapEntityId) != null)
            {
                return fallen.TurnsEndedAsDead == 0 ? ValidationResult.Fail(ValidationResult.NOT_ALLOWED)
                    : team.ResourcesState.CanAffordCost(RevivalPrice(fallen)) ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ENOUGH_RESOURCES);
            }
            if (_facade.MapEntities.Get(mapEntityId) == null || team == null || _facade.Commanders.All.Any(x => x.Reference == reference)
                || _facade.Commanders.GetForTeam(team.Id).Length >= team.Stats.CommanderPopulationCap.GetValue())
            {
                return ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
            }
            return team.ResourcesState.CanAffordCost(CommanderCost) ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ENOUGH_RESOURCES);
        }

        // Hires the commander for the team that holds the entity: the team pays the hiring price and the commander stands at the entity.
        public void PurchaseCommander(int mapEntityId, CommanderReference reference)
        {
            Record(nameof(PurchaseCommander), mapEntityId, reference);
            var entity = _facade.MapEntities.Get(mapEntityId);
            var team = _facade.TeamsState.Find(_facade.MapEntities.GetOwningTeamId(mapEntityId));
            var fallen = team == null ? null : FindFallen(team.Id, reference);
            if (!CanPurchaseCommander(mapEntityId, reference).success || !team.ResourcesState.Spend(fallen != null ? RevivalPrice(fallen) : CommanderCost))
            {
                return;
            }
            if (fallen != null)
            {
                // Revived, it stands at the entity again; as it is back on the map, it is announced as a commander placed there is.
                fallen.IsAlive = true;
                fallen.Position = entity.Position;
                OnCommanderRevived?.Invoke(fallen.Id);
                OnCommanderAdded?.Invoke(fallen);
                return;
            }
            var definition = _facade.WielderLookup.Get(reference);
            _facade.Commanders.Add(new CommanderState(State.TakeId(), reference)
            {
                TeamId = team.Id,
                TeamFactionIndex = team.FactionIndex,
                Faction = definition.FactionIndex,
                Name = definition.NameKey,
                Position = entity.Position,
            });
        }

        private CommanderState FindFallen(int teamId, CommanderReference reference)
        {
            return State.Commanders.FirstOrDefault(c => c.TeamId == teamId && !c.IsAlive && c.Reference == reference);
        }

        private static Cost RevivalPrice(CommanderState fallen)
        {
            return new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, fallen.ReviveCost) });
        }

        // The caster pays the spell's essence; a teleport puts it on the first free tile beside its team's first town.
        public void CastAdventureSpell(int commanderId, SongsOfConquest.Common.Spells.ISpellDefinition spell)
        {
            Record(nameof(CastAdventureSpell), commanderId, spell.NameKey);
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander == null || !commander.EssenceWallet.CanAffordToCast(spell))
            {
                return;
            }
            spell.Cost.ForEach(cost => commander.EssenceWallet.Add(cost.Type, -cost.Amount));
            if (spell.GetTier(0).EffectType == SongsOfConquest.Common.Spells.SpellEffectType.Teleport)
            {
                TownPortal(commander);
            }
            OnCommanderInternalStateChanged?.Invoke(commander);
        }

        // The commander is put on a free tile beside its team's first town.
        public void TownPortal(CommanderState commander)
        {
            var town = _facade.MapEntities.GetAllOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Town).FirstOrDefault();
            if (town != null && DropArtifactOnGroundCommand.TryGetArtifactSpawnPoint(town.Position, new List<Vector2Int>(), _facade.Level.GetElevation(town.Position), out Vector2Int point, _facade, commander.TeamId))
            {
                Teleport(commander.Id, point);
            }
        }

        public void UpdateSpellbookQuickbar(int commanderId, int[] quickbar)
        {
            Record(nameof(UpdateSpellbookQuickbar), commanderId, string.Join(" ", quickbar));
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander != null)
            {
                commander.SpellbookQuickbar = quickbar.ToArray();
            }
        }

        public ValidationResult CanEjectCommander(int mapEntityId)
        {
            return _facade.MapEntities.GetStoredCommander(mapEntityId) != null ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
        }

        public void EjectCommander(int mapEntityId)
        {
            Record(nameof(EjectCommander), mapEntityId);
            var commander = (CommanderState)_facade.MapEntities.GetStoredCommander(mapEntityId);
            if (commander == null)
            {
                return;
            }
            commander.StoredBuildingId = -1;
            (_facade.MapEntities.Get(mapEntityId)?.GetComponent<ICommanderStorageComponent>() as CommanderStorageComponent)?.SetStoredCommander(-1);
            OnCommanderEjectedFromBuilding?.Invoke(commander.Id, mapEntityId);
            OnCommanderInternalStateChanged?.Invoke(commander);
        }

        public void StoreCommander(int commanderId, int mapEntityId)
        {
            Record(nameof(StoreCommander), commanderId, mapEntityId);
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander == null || _facade.MapEntities.GetStoredCommander(mapEntityId) != null)
            {
                return;
            }
            commander.StoredBuildingId = mapEntityId;
            (_facade.MapEntities.Get(mapEntityId)?.GetComponent<ICommanderStorageComponent>() as CommanderStorageComponent)?.SetStoredCommander(commanderId);
            OnCommanderStoredInBuilding?.Invoke(commanderId, mapEntityId);
            OnCommanderInternalStateChanged?.Invoke(commander);
        }

        // The tutor passes on half of the experience it has over the pupil.
        public void Tutor(int commanderId, int targetCommanderId)
        {
            Record(nameof(Tutor), commanderId, targetCommanderId);
            var tutor = _facade.CommandersState.Find(commanderId);
            var pupil = _facade.CommandersState.Find(targetCommanderId);
            if (tutor == null || pupil == null)
            {
                return;
            }
            int gained = Math.Max(0, (tutor.StatsState.Experience - pupil.StatsState.Experience) / 2);
            GainExperience(pupil, gained, XpSource.Tutoring);
        }

        public void GainExperience(CommanderState commander, int experience, XpSource source)
        {
            int levelBefore = commander.Level;
            commander.StatsState.Experience += experience;
            int levelsGained = commander.Level - levelBefore;
            commander.UnspentSkillPoints += levelsGained;
            // A level gained offers the skills the commander could take next.
            if (levelsGained > 0 && _facade.SkillLookup != null)
            {
                commander.SkillChoices = _facade.SkillLookup.GetChoosableSkills(_facade.Teams, commander, _facade.InstanceRandomSeed, false);
            }
            OnCommanderGainedXP?.Invoke(new CommanderGainedXpPayload { Commander = commander, XpGained = experience, LevelsGained = levelsGained, Source = source });
        }

        public void RaiseCommanderAdded(CommanderState commander)
        {
            OnCommanderAdded?.Invoke(commander);
        }

        // Walks a commander along a path, spending a move per step while it has moves left.
        public void MoveCommander(int commanderId, Vector2Int[] path)
        {
            Record(nameof(MoveCommander), commanderId, string.Join(" ", path));
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander == null || path.Length == 0)
            {
                return;
            }
            var walked = new List<Fennelia.Pathfinding.PathNode>();
            foreach (var point in path)
            {
                int cost = _facade.LevelState.GetStaticTravelCost(commander.TeamId, point);
                if (cost > commander.MovesLeft)
                {
                    break;
                }
                commander.MovesLeft -= cost;
                commander.Position = point;
                walked.Add(new Fennelia.Pathfinding.PathNode(new Unity.Mathematics.int2(point.x, point.y), cost));
                _facade.LevelState.ExplorePoint(commander.TeamId, point, commander.StatsState.ViewRadius.GetValue());
            }
            if (walked.Count == 0)
            {
                return;
            }
            OnCommanderMoved?.Invoke(new OnCommanderMovedPayload { CommanderId = commanderId, path = walked.ToArray() });
            OnCommanderMovementDecreased?.Invoke(commander);
        }

        // The team is out of the game; its turns are skipped from now on.
        public void KillTeam(int teamId)
        {
            var team = _facade.TeamsState.Find(teamId);
            if (team != null && team.IsAlive)
            {
                KillTeam(team);
            }
        }

        // The commander is put on the tile at once, without spending moves; the move is announced as a one-step path.
        public void Teleport(int commanderId, Vector2Int location)
        {
            var commander = _facade.CommandersState.Find(commanderId);
            if (commander == null || !_facade.LevelState.IsPointWithinMapForTravel(location))
            {
                return;
            }
            commander.Position = location;
            _facade.LevelState.ExplorePoint(commander.TeamId, location, commander.StatsState.ViewRadius.GetValue());
            OnCommanderMoved?.Invoke(new OnCommanderMovedPayload { CommanderId = commanderId, path = new[] { new Fennelia.Pathfinding.PathNode(new Unity.Mathematics.int2(location.x, location.y), 0) } });
        }

        // A stack of the troop joins the parent in that formation slot, or the stack of its kind already there.
        public void AddTroop(int parentId, TroopParentType parentType, TroopReference troop, int count, int slot)
        {
            var same = _facade.TroopsState.GetChildren(parentId, parentType).FirstOrDefault(t => t.Reference.IsSameKind(troop));
            if (same != null)
            {
                same.Stats.Size += count;
            }
            else
            {
                _facade.TroopsState.Create(troop, count, parentId, parentType, slot);
            }
            RaiseTroopsUpdated(parentId, parentType);
        }

        // A hostile the commander met offers to join it instead of fighting.
        public void RaiseHostileOffersToJoin(OnHostileOffersToJoinPayload payload)
        {
            OnHostileOffersToJoin?.Invoke(payload);
        }

        // The commander reached the map entity and interacts with it.
        public void RaiseInteractionResult(int commanderId, int mapEntityId)
        {
            OnInteractionResult?.Invoke((commanderId, mapEntityId));
        }

        // A story trigger of the map fired.
        public void RaiseTrigger(OnTriggerPayload payload)
        {
            OnTrigger?.Invoke(payload);
        }

        private readonly Queue<OnTriggerPayload> _pendingTriggers = new Queue<OnTriggerPayload>();
        private bool _isTriggerSeriesOpen;

        // What the commander did at the place sets off the map's triggers of that source there, as one series.
        public void RaiseMapTriggers(TriggerExecutedCommand.TriggerSource source, ICommanderState commander, Vector2Int place, int entityId)
        {
            foreach (MapFormat.MapTriggerFormat trigger in _facade.LevelState.Map.Contents.Triggers.Where(x => x.Source == source && x.Position == place))
            {
                _pendingTriggers.Enqueue(new OnTriggerPayload
                {
                    InteractingCommanderId = commander.Id,
                    InteractingCommanderTeamId = commander.TeamId,
                    TriggerCommanderId = commander.Id,
                    TriggerCommanderTeamId = commander.TeamId,
                    TriggerCommanderPosition = commander.Position,
                    TriggerEntityId = entityId,
                    Source = source,
                    TriggerData = trigger.Data,
                });
            }
        }

        // Once the client is done with a trigger, the next of its series fires; after the last the series is completed.
        public void GoOnWithTriggers()
        {
            if (_pendingTriggers.Count > 0)
            {
                _isTriggerSeriesOpen = true;
                RaiseTrigger(_pendingTriggers.Dequeue());
            }
            else if (_isTriggerSeriesOpen)
            {
                _isTriggerSeriesOpen = false;
                OnTriggerSeriesCompleted?.Invoke();
            }
        }

        public void RaiseRandomEvent(RandomEventResult result)
        {
            OnRandomEvent?.Invoke(result);
        }

        public void RaiseMapEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            OnMapEntityClaimed?.Invoke(payload);
        }

        public void RaiseMagicGateStatusChanged(MagicGateNotificationCommand.Response response)
        {
            OnMagicGateStatusChanged?.Invoke(response);
        }

        public void RaiseResourceUpdated(int teamId)
        {
            OnResourceUpdated?.Invoke(new ResourceUpdatedPayload { TeamId = teamId });
        }

        public void RaiseConstructionCompleted(int buildingId)
        {
            OnConstructionCompleted?.Invoke(new OnConstructionCompletedPayload { EntityId = buildingId });
        }

        public void RaiseMapEntityCreated(int mapEntityId)
        {
            OnMapEntityCreated?.Invoke(mapEntityId);
        }

        public void RaiseMapEntityDisabled(int mapEntityId)
        {
            OnMapEntityDisabled?.Invoke(mapEntityId);
        }

        // The battle is over: the teams leave the battle and the result is announced.
        public void ReportBattleResult(IBattleResult result)
        {
            Record(nameof(ReportBattleResult));
            foreach (var teamData in State.Round.CurrentTurn.Teams)
            {
                teamData.IsCurrentlyInBattle = false;
            }
            OnBattleResult?.Invoke(result);
        }

        // The experience a battle's winner gains for each enemy unit slain.
        public const int ExperiencePerUnitSlain = 100;

        // The battle fought in the battle scene, kept until the adventure runs again: its result and the units left of each of its sides' stacks.
        private (IBattleResult Result, Dictionary<int, int> Survivors)? _foughtBattle;

        // The battle's server reports the end of a battle of the adventure's commanders, with the units left of each stack (by troop id);
        // the beaten commander's artifacts are the loot.
        public void EndBattle(IBattleResult result, Dictionary<int, int> survivors)
        {
            Record(nameof(EndBattle));
            var loser = new[] { result.Statistics.Attacker, result.Statistics.Defender }.FirstOrDefault(x => x.Outcome == BattleOutcome.Loss);
            if (loser != null && result is BattleResult battleResult)
            {
                battleResult.Loot.Artifacts = _facade.Artifacts.GetForOwner(loser.Commander.Id).Select(x => x.Type).ToArray();
            }
            _foughtBattle = (result, survivors);
        }

        // Back in the adventure, the battle's outcome is carried out: each stack keeps the units that lived (a stack left with none is gone),
        // the teams leave the battle, a side that did not win falls, and the winner gains experience for the enemy units slain.
        public void CarryOutFoughtBattle()
        {
            if (_foughtBattle == null)
            {
                return;
            }
            var (result, survivors) = _foughtBattle.Value;
            _foughtBattle = null;
            var lost = new Dictionary<int, int>();
            foreach (var (troopId, size) in survivors)
            {
                var troop = _facade.TroopsState.Find(troopId);
                lost[troop.ParentId] = lost.GetValueOrDefault(troop.ParentId) + troop.Stats.Size - size;
                troop.Stats.Size = size;
                if (size <= 0)
                {
                    State.Troops.Remove(troop);
                }
            }
            var sides = new[] { result.Statistics.Attacker, result.Statistics.Defender };
            foreach (var side in sides)
            {
                RaiseTroopsUpdated(side.Commander.Id, TroopParentType.Commander);
                SetInBattle(side.TeamId, false);
            }
            for (int index = 0; index < sides.Length; index++)
            {
                var statistics = _facade.TeamsState.Find(sides[index].TeamId)?.Statistics;
                if (statistics != null && sides[index].Outcome == BattleOutcome.Win)
                {
                    statistics.BattlesWon++;
                }
                else if (statistics != null && sides[index].Outcome == BattleOutcome.Loss)
                {
                    statistics.BattlesLost++;
                }
                if (sides[index].Outcome != BattleOutcome.Win)
                {
                    KillCommander(sides[index].Commander.Id);
                }
                else if (_facade.CommandersState.Find(sides[index].Commander.Id) is CommanderState winner)
                {
                    GainExperience(winner, lost.GetValueOrDefault(sides[1 - index].Commander.Id) * ExperiencePerUnitSlain, XpSource.Battle);
                    foreach (var artifact in sides[1 - index].Outcome == BattleOutcome.Loss ? _facade.Artifacts.GetForOwner(sides[1 - index].Commander.Id) : new IArtifactState[0])
                    {
                        artifact.OwnerId = winner.Id;
                        artifact.EquippedInSlot = InventorySlot.Backpack;
                        OnArtifactChanged?.Invoke(artifact.Id, true);
                    }
                }
            }
        }

        // A commander's answer to the world popup of the map object it reached: at a teleporter it is put on the chosen destination, else the
        // team pays the popup's price and the commander gains the answer's experience.
        public void AnswerWorldPopup(int commanderId, int mapEntityId, int answer)
        {
            Record(nameof(AnswerWorldPopup), commanderId, mapEntityId, answer);
            var commander = _facade.CommandersState.Find(commanderId);
            var entity = _facade.MapEntities.Get(mapEntityId);
            if (commander == null || entity == null || !entity.TryGetComponent(out WorldPopupComponent popup) || answer < 0)
            {
                return;
            }
            if (popup.Kind == WorldPopupKind.Teleport)
            {
                if (answer < popup.Destinations.Count)
                {
                    Teleport(commanderId, popup.Destinations[answer]);
                }
                return;
            }
            var team = _facade.TeamsState.Find(commander.TeamId);
            if (answer < popup.Experience.Count && team.ResourcesState.Spend(popup.Cost))
            {
                RaiseResourceUpdated(team.Id);
                GainExperience(commander, popup.Experience[answer], XpSource.Unknown);
            }
        }

        // The game has been decided: the living teams outside the winning partnership have lost.
        public void CompleteWinCondition(AdventureGameResult result)
        {
            Record(nameof(CompleteWinCondition));
            _facade.Result = result;
            OnWinConditionComplete?.Invoke(result);
            int[] winners = _facade.Teams.GetPartnershipByPartnershipId(result.WinningPartnershipId)?.TeamsInPartnership ?? new int[0];
            foreach (var team in State.Teams.Where(t => t.IsAlive && !t.GetIsNeutral() && !winners.Contains(t.Id)).ToList())
            {
                OnTeamLost?.Invoke(new OnTeamLostPayload { TeamId = team.Id, LoseConditionText = string.Empty, CustomText = string.Empty });
            }
        }

        // Battles.

        private void SetInBattle(int teamId, bool inBattle)
        {
            foreach (var teamData in State.Round.CurrentTurn.Teams.Where(t => t.TeamId == teamId))
            {
                teamData.IsCurrentlyInBattle = inBattle;
                RaiseRoundDataUpdated(teamId, inBattle ? UpdateRoundDataAction.SetToWaitingForBattleResult : UpdateRoundDataAction.SetToNotReadyToEndTurn);
            }
        }

        public void Attack(int attackingCommanderId, int defendingCommanderId, AttackCommanderCommand.FightOrFlightHandling handling)
        {
            Record(nameof(Attack), attackingCommanderId, defendingCommanderId, handling);
            var attacker = _facade.CommandersState.Find(attackingCommanderId);
            var defender = _facade.CommandersState.Find(defendingCommanderId);
            if (attacker == null || defender == null)
            {
                return;
            }
            SetInBattle(attacker.TeamId, true);
            SetInBattle(defender.TeamId, true);
            OnCommanderAttackInitiated?.Invoke(attacker, defender, _facade.LevelState.Map,
                _facade.GetAllBattlingTroopsForCommander(attackingCommanderId).Select(t => t.Id).ToArray(),
                _facade.GetAllBattlingTroopsForCommander(defendingCommanderId).Select(t => t.Id).ToArray());
            // Each attack waits for its own placements.
            foreach (int id in new[] { attackingCommanderId, defendingCommanderId })
            {
                BattlePlacements.Remove(id);
                QuickBattles.Remove(id);
            }
            _attack = (attackingCommanderId, defendingCommanderId);
            StartBattleWhenReady();
        }

        // The battle that the last attack started once both sides were ready: its commanders, and whether the attacker asked for a quick battle.
        public (int Attacker, int Defender, bool Quick)? InitiatedBattle { get; private set; }

        // The commanders whose side is readied for a quick battle.
        public HashSet<int> QuickBattles { get; } = new HashSet<int>();

        // The attack waiting for its human sides to be made ready for battle.
        private (int Attacker, int Defender)? _attack;

        // The battle starts once each side of the attack is ready: a computer side always is, a human side once its placements are in.
        private void StartBattleWhenReady()
        {
            if (_attack == null || !new[] { _attack.Value.Attacker, _attack.Value.Defender }.All(id => BattlePlacements.ContainsKey(id) || _facade.TeamsState.Find(_facade.CommandersState.Find(id)?.TeamId ?? -1)?.AiMode != AiMode.None))
            {
                return;
            }
            InitiatedBattle = (_attack.Value.Attacker, _attack.Value.Defender, QuickBattles.Contains(_attack.Value.Attacker));
            _attack = null;
            OnBattleInitiated?.Invoke();
        }

        public void CancelAttack(int attackingCommanderId, int defendingCommanderId)
        {
            Record(nameof(CancelAttack), attackingCommanderId, defendingCommanderId);
            _attack = null;
            var attacker = _facade.CommandersState.Find(attackingCommanderId);
            var defender = _facade.CommandersState.Find(defendingCommanderId);
            if (attacker != null)
            {
                SetInBattle(attacker.TeamId, false);
            }
            if (defender != null)
            {
                SetInBattle(defender.TeamId, false);
            }
            OnAttackCancelled?.Invoke(new OnAttackCancelledPayload { AttackingCommanderId = attackingCommanderId, DefendingCommanderId = defendingCommanderId });
        }

        // The joining commander's troops go over to the attacker and the joining commander leaves the map.
        public void AcceptOfferToJoin(int attackingCommanderId, int joiningCommanderId)
        {
            Record(nameof(AcceptOfferToJoin), attackingCommanderId, joiningCommanderId);
            foreach (var troop in _facade.TroopsState.GetChildren(joiningCommanderId, TroopParentType.Commander).ToList())
            {
                MoveTroop(troop, attackingCommanderId, TroopParentType.Commander);
            }
            RemoveCommander(joiningCommanderId);
            RaiseTroopsUpdated(attackingCommanderId, TroopParentType.Commander);
        }

        public void DisbandJoiningHostileCommander(int attackingCommanderId, int joiningCommanderId)
        {
            Record(nameof(DisbandJoiningHostileCommander), attackingCommanderId, joiningCommanderId);
            State.Troops.RemoveAll(t => t.ParentType == TroopParentType.Commander && t.ParentId == joiningCommanderId);
            RemoveCommander(joiningCommanderId);
        }

        public void RemoveCommander(int commanderId)
        {
            if (State.Commanders.RemoveAll(c => c.Id == commanderId) > 0)
            {
                OnCommanderRemoved?.Invoke(new OnCommanderRemovedPayload { CommanderId = commanderId });
            }
        }

        public void SetAsReadyForBattle(int commanderId, BattleTroopPlacementDefinition[] placements, bool quickBattle = false)
        {
            Record(nameof(SetAsReadyForBattle), commanderId, quickBattle);
            BattlePlacements[commanderId] = placements;
            if (quickBattle)
            {
                QuickBattles.Add(commanderId);
            }
            StartBattleWhenReady();
        }
    }
}
