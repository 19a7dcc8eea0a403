// Stand-in for the adventure state records: plain classes holding what the facade and its callers set.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    public class TeamResourcesState : ITeamResourcesState
    {
        private readonly Dictionary<ResourceType, Resource> _resources = new Dictionary<ResourceType, Resource>();

        public Resource Gold => GetResource(ResourceType.Gold);
        public Resource Wood => GetResource(ResourceType.Wood);
        public Resource Stone => GetResource(ResourceType.Stone);
        public Resource AncientAmber => GetResource(ResourceType.AncientAmber);
        public Resource Glimmerweave => GetResource(ResourceType.Glimmerweave);
        public Resource CelestialOre => GetResource(ResourceType.CelestialOre);

        public Resource GetResource(ResourceType type)
        {
            if (!_resources.TryGetValue(type, out var resource))
            {
                resource = new Resource(type, 0);
                _resources[type] = resource;
            }
            return resource;
        }

        public IEnumerable<Resource> GetAllResources()
        {
            return _resources.Values.ToArray();
        }

        public bool CanAffordResource(ResourceType type, int amount)
        {
            return GetResource(type).Amount >= amount;
        }

        public bool CanAffordCost(Cost cost)
        {
            if (cost == null)
            {
                return true;
            }
            foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
            {
                if (!CanAffordResource(type, cost.GetAmount(type)))
                {
                    return false;
                }
            }
            return true;
        }

        // Takes the cost off the stock; returns false (and takes nothing) when it cannot be paid.
        public bool Spend(Cost cost)
        {
            if (!CanAffordCost(cost))
            {
                return false;
            }
            if (cost != null)
            {
                foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Distinct())
                {
                    GetResource(type).Amount -= cost.GetAmount(type);
                }
            }
            return true;
        }

        public ITeamResourcesState Copy()
        {
            var copy = new TeamResourcesState();
            foreach (var pair in _resources)
            {
                copy.GetResource(pair.Key).Amount = pair.Value.Amount;
            }
            return copy;
        }
    }

    public class TeamState : ITeamState, IBacteriaOwner
    {
        public TeamState(int id)
        {
            Id = id;
        }

        public int Id { get; }
        public string Name { get; set; }
        public int Color { get; set; }
        public TeamColors Colors { get; set; } = new TeamColors();
        public int FactionIndex { get; set; }
        public AiMode AiMode { get; set; }
        public AiDifficulty AiDifficulty { get; set; }
        public bool IsAlive { get; set; } = true;
        public bool IsNeutral { get; set; }
        public bool IsLocal { get; set; } = true;
        public int ClientId { get; set; } = -1;
        public int CommanderCountLimit { get; set; }
        public int CommanderLevelLimit { get; set; } = -1;
        public Dictionary<ResourceType, int> Income { get; } = new Dictionary<ResourceType, int>();
        public TeamResourcesState ResourcesState { get; set; } = new TeamResourcesState();
        public ITeamResourcesState Resources => ResourcesState;
        public TeamStats Stats { get; } = new TeamStats();
        public TeamStatistics Statistics { get; } = new TeamStatistics();
        public int RoundWhenLostAbilityToPurchaseCommander { get; set; } = -1;
        public TeamPlayerSettings PlayerSettings { get; set; } = new TeamPlayerSettings();
        public List<BacteriaReference> Bacterias { get; set; } = new List<BacteriaReference>();

        public bool GetIsNeutral()
        {
            return IsNeutral;
        }

        public bool IsHumanPlayer()
        {
            return !IsNeutral && AiMode == AiMode.None;
        }
    }

    public interface ITeamColorManifest
    {
        TeamColors NeutralColor { get; }
        TeamColors GetTeamColor(int colorIndex);
    }

    // Team colours by colour index: the ones set by the host, otherwise evenly spread hues.
    public class TeamColorManifest : ITeamColorManifest
    {
        public readonly Dictionary<int, TeamColors> Colors = new Dictionary<int, TeamColors>();

        public TeamColors NeutralColor { get; set; } = new TeamColors { Primary = Color.gray };

        public TeamColors GetTeamColor(int colorIndex)
        {
            if (!Colors.TryGetValue(colorIndex, out var colors))
            {
                colors = new TeamColors { Primary = Color.HSVToRGB(Mathf.Repeat(colorIndex * 0.137f, 1f), 0.75f, 0.9f) };
                Colors[colorIndex] = colors;
            }
            return colors;
        }
    }

    public class PartnershipState : IPartnershipState
    {
        public PartnershipState(int id, int[] teams)
        {
            Id = id;
            TeamsInPartnership = teams;
        }

        public int Id { get; }
        public int[] TeamsInPartnership { get; set; }
    }

    public class CommanderState : ICommanderState
    {
        public CommanderState(int id, CommanderReference reference)
        {
            Id = id;
            Reference = reference;
        }

        public int Id { get; }
        public int TeamId { get; set; } = -1;
        public int TeamFactionIndex { get; set; }
        public int Faction { get; set; }
        public CommanderReference Reference { get; set; }
        public Vector2Int Position { get; set; }
        public int MovesLeft { get; set; }
        public bool IsAlive { get; set; } = true;
        public int Level => CommanderLevelUtility.GetLevelFromExperience(StatsState.Experience);
        public int UnspentSkillPoints { get; set; }
        public int StoredBuildingId { get; set; } = -1;
        public int TurnsEndedAsDead { get; set; }
        public bool DisablesWithdraw { get; set; }
        public CommanderStats StatsState { get; set; } = new CommanderStats();
        public ICommanderStats Stats => StatsState;
        public List<SkillReference> Skills { get; set; } = new List<SkillReference>();
        // The skills offered when the commander next chooses one.
        public List<SkillReference> SkillChoices { get; set; } = new List<SkillReference>();
        public int[] SpellbookQuickbar { get; set; } = new int[0];
        public EssenceWallet EssenceWallet { get; } = new EssenceWallet();
        public Dictionary<EssenceType, int> EssenceIncome { get; } = new Dictionary<EssenceType, int>();
        public CommanderDestination Destination { get; } = new CommanderDestination();
        public CommanderAiState Ai { get; } = new CommanderAiState();
        public List<BacteriaReference> Bacterias { get; set; } = new List<BacteriaReference>();
        // The actions offered on the commander's sheet.
        public List<SongsOfConquest.Common.GameActions.IGameAction> Actions { get; } = new List<SongsOfConquest.Common.GameActions.IGameAction>();
        // An empty commander leads troops without a hero of its own.
        public bool IsEmpty { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public int RoundsUntilRevival { get; set; }
        public int ReviveCost { get; set; }

        public int GetLevel()
        {
            return Level;
        }

        public int GetLevelOfSkill(SkillTypes skill)
        {
            return Skills.Where(s => s.Skill == skill).Select(s => s.Level).DefaultIfEmpty(0).Max();
        }

        public bool GetIsEmpty()
        {
            return IsEmpty;
        }

        public bool IsStoredInBuilding()
        {
            return StoredBuildingId != -1;
        }

        public bool HasUnspentSkillPoints()
        {
            return UnspentSkillPoints > 0;
        }
    }

    public class TroopState : ITroopState, IBacteriaOwner
    {
        public TroopState(int id, TroopReference reference)
        {
            Id = id;
            Reference = reference;
        }

        public int Id { get; }
        public TroopReference Reference { get; set; }
        public int TeamId { get; set; } = -1;
        public int ParentId { get; set; } = -1;
        public TroopParentType ParentType { get; set; }
        public int FormationIndex { get; set; }
        public TroopStats Stats { get; } = new TroopStats();
        public List<BacteriaReference> Bacterias { get; set; } = new List<BacteriaReference>();
    }

    // Bacterias held by something that keeps no state record of its own here (a map entity).
    public class BacteriaHolder : IBacteriaOwner
    {
        public List<BacteriaReference> Bacterias { get; } = new List<BacteriaReference>();
    }
}
