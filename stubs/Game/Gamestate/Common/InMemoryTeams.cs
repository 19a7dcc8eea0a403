// Stand-in for the teams part of the adventure facade: teams, partnerships, bans and the turn queue kept in memory.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Addons;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryTeams : ITeamsFacade
    {
        private readonly InMemoryAdventureFacade _facade;
        private readonly HashSet<string> _bans = new HashSet<string>();

        public InMemoryTeams(InMemoryAdventureFacade facade)
        {
            _facade = facade;
        }

        private AdventureState State => _facade.State;

        public int LocalTeamInControlId { get; set; } = -1;
        // Interaction states set by the start or the caller; a team without one gets the state worked out below.
        public Dictionary<int, TeamInteractionState> InteractionStates { get; } = new Dictionary<int, TeamInteractionState>();
        public int Chapter { get; set; } = 1;
        public int Page { get; set; } = 1;

        public ITeamState[] All => State.Teams.Cast<ITeamState>().ToArray();
        public ITeamState LocalTeamInControl => Get(LocalTeamInControlId);
        public ITeamState[] CurrentTeams => State.Round.CurrentTurn.Teams.Select(t => Get(t.TeamId)).Where(t => t != null).ToArray();
        public bool IsCurrentLocal => State.Round.CurrentTurn.Teams.Any(t => t.TeamId == LocalTeamInControlId);
        public int CurrentRound => State.Round.RoundNumber;
        public TurnStyle CurrentTurnStyle => State.TurnStyle;
        public int HumanControlledTeamsCount => State.Teams.Count(t => t.IsAlive && t.IsHumanPlayer());
        public int GetNeutralTeamId => State.Teams.FirstOrDefault(t => t.IsNeutral)?.Id ?? -1;

        public ITeamState Get(int teamId)
        {
            return Find(teamId);
        }

        public TeamState Find(int teamId)
        {
            return State.Teams.FirstOrDefault(t => t.Id == teamId);
        }

        public List<ITeamState> GetQueueAsTeamStates()
        {
            return State.Round.Turns.SelectMany(turn => turn.Teams).Select(t => t.TeamId).Distinct()
                .Select(Get).Where(t => t != null).ToList();
        }

        public bool GetIsLocal(int teamId)
        {
            return Find(teamId)?.IsLocal ?? false;
        }

        public bool GetIsRemoteOrAI(int teamId)
        {
            var team = Find(teamId);
            return team == null || !team.IsLocal || !team.IsHumanPlayer();
        }

        public bool IsNotInCurrentTurn(int teamId)
        {
            return State.Round.CurrentTurn.Teams.All(t => t.TeamId != teamId);
        }

        public int GetClientForTeam(int teamId)
        {
            return Find(teamId)?.ClientId ?? -1;
        }

        public int[] GetClientsInTeam(int teamId)
        {
            int client = GetClientForTeam(teamId);
            return client >= 0 ? new[] { client } : new int[0];
        }

        public Resource GetIncome(int teamId, ResourceType type)
        {
            var team = Find(teamId);
            int amount = team != null && team.Income.TryGetValue(type, out var value) ? value : 0;
            amount += _facade.MapEntities.GetAllOwnedEntities(teamId).Select(e => e.GetComponent<IIncomeGeneratorComponent>()).Where(c => c != null)
                .SelectMany(c => c.GetCurrentIncome().Resources).Where(r => r.Type == type).Sum(r => r.Amount);
            return new Resource(type, amount);
        }

        public IPartnershipState GetPartnershipByTeamId(int teamId)
        {
            return State.Partnerships.FirstOrDefault(p => p.TeamsInPartnership.Contains(teamId))
                ?? new PartnershipState(-1, new[] { teamId });
        }

        public IPartnershipState GetPartnershipByPartnershipId(int partnershipId)
        {
            return State.Partnerships.FirstOrDefault(p => p.Id == partnershipId);
        }

        // The teams (first) that keep a non-aggression pact towards another (second).
        public HashSet<(int TeamId, int OtherTeamId)> NonAggressionPacts { get; } = new HashSet<(int, int)>();

        public bool HasNonAggressionPact(int teamId, int otherTeamId)
        {
            return NonAggressionPacts.Contains((teamId, otherTeamId));
        }

        public bool IsInPartnership(int teamId, int otherTeamId)
        {
            return teamId == otherTeamId || State.Partnerships.Any(p => p.TeamsInPartnership.Contains(teamId) && p.TeamsInPartnership.Contains(otherTeamId));
        }

        public TeamInteractionState GetTeamInteractionState(int teamId)
        {
            if (InteractionStates.TryGetValue(teamId, out var set))
            {
                return set;
            }
            var team = Find(teamId);
            if (team == null)
            {
                return TeamInteractionState.None;
            }
            if (!team.IsAlive)
            {
                return TeamInteractionState.Outside;
            }
            var turnData = State.Round.CurrentTurn.Teams.FirstOrDefault(t => t.TeamId == teamId);
            // A local team waits out the others' turns on the map; another team watches.
            if (turnData == null)
            {
                return team.IsLocal && team.IsHumanPlayer() ? TeamInteractionState.Outside : TeamInteractionState.Watching;
            }
            if (turnData.IsCurrentlyInBattle)
            {
                return TeamInteractionState.ResolveBattle;
            }
            if (!team.IsHumanPlayer())
            {
                return TeamInteractionState.AiControlsUnit;
            }
            return team.IsLocal ? TeamInteractionState.Outside : TeamInteractionState.Watching;
        }

        // A turn that a living human team of this machine plays hands control to it: in hotseat play the turn passes this machine from team to team.
        public void FollowTurn()
        {
            TeamState team = State.Round.CurrentTurn.Teams.Where(t => t.IsAlive).Select(t => Find(t.TeamId)).FirstOrDefault(t => t != null && t.IsLocal && t.IsHumanPlayer());
            if (team != null)
            {
                LocalTeamInControlId = team.Id;
            }
        }

        public ITurnData GetTurnData(int teamId)
        {
            return State.Round.CurrentTurn.Teams.FirstOrDefault(t => t.TeamId == teamId)
                ?? new AdventureTurnTeamData { TeamId = teamId, IsAlive = Find(teamId)?.IsAlive ?? false };
        }

        // Bans something for a team (or a faction, for research): a commander, a building at a level, a building type or a research.
        public void Ban(int teamOrFactionId, object banned)
        {
            _bans.Add(teamOrFactionId + ":" + banned);
        }

        public bool IsBanned(int teamId, CommanderReference commander)
        {
            return _bans.Contains(teamId + ":" + commander);
        }

        public bool IsBanned(int teamId, IMapEntityBlueprint blueprint, int level)
        {
            return _bans.Contains(teamId + ":" + blueprint.Id + "@" + level) || _bans.Contains(teamId + ":" + (MapEntityType)blueprint.Id);
        }

        public bool IsBanned(int teamId, MapEntityType building)
        {
            return _bans.Contains(teamId + ":" + building);
        }

        public bool IsBanned(int factionIndex, ResearchTypes research)
        {
            return _bans.Contains(factionIndex + ":" + research);
        }

        public bool IsBattlefieldOccupied()
        {
            return State.Round.CurrentTurn.Teams.Any(t => t.IsCurrentlyInBattle);
        }

        public int GetChapter()
        {
            return Chapter;
        }

        public int GetPage()
        {
            return Page;
        }

        public (bool hasLimit, int limit) CommanderLevelLimit(int teamId)
        {
            int limit = Find(teamId)?.CommanderLevelLimit ?? -1;
            return (limit >= 0, limit);
        }

        // Add-on ownership is never granted here.
        public bool DoesTeamOwnAddon(int teamId, Addon addon)
        {
            return false;
        }

        public ITeamState Create(int teamId, int color, int factionIndex, string name, ITeamResourcesState resources, int commanderCountLimit)
        {
            var team = new TeamState(teamId)
            {
                Color = color,
                FactionIndex = factionIndex,
                Name = name,
                CommanderCountLimit = commanderCountLimit,
                IsNeutral = teamId >= InMemoryAdventureFacade.FirstNeutralTeamId
            };
            team.Colors.Primary = _facade.ColorManifest.GetTeamColor(color).Primary;
            team.Stats.CommanderPopulationCap.Value = commanderCountLimit;
            if (resources != null)
            {
                foreach (var resource in resources.GetAllResources())
                {
                    team.ResourcesState.GetResource(resource.Type).Amount = resource.Amount;
                }
            }
            State.Teams.RemoveAll(t => t.Id == teamId);
            State.Teams.Add(team);
            if (LocalTeamInControlId == -1 && !team.IsNeutral)
            {
                LocalTeamInControlId = teamId;
            }
            return team;
        }

        public void AddPartnershipStates(Dictionary<int, List<int>> partnerships)
        {
            foreach (var pair in partnerships)
            {
                State.Partnerships.RemoveAll(p => p.Id == pair.Key);
                State.Partnerships.Add(new PartnershipState(pair.Key, pair.Value.ToArray()));
            }
        }

        public int GetCommanderCountLimit(int teamId)
        {
            var team = Find(teamId);
            if (team != null)
            {
                return team.CommanderCountLimit;
            }
            // The map settings' wielder cap 0 is the lobby's Default: four, as the Adventure scene's teams have.
            return _facade.MapSettings != null ? (_facade.MapSettings.WielderCap > 0 ? _facade.MapSettings.WielderCap : 4) : int.MaxValue;
        }

        public int GetTeamStateId(StartingTeamInfo startingTeamInfo)
        {
            int teamId = startingTeamInfo.Team.GetTeamId();
            return Find(teamId) != null ? teamId : -1;
        }

        public void ReplaceRoundData(AdventureRoundData round)
        {
            State.Round = round;
        }
    }
}
