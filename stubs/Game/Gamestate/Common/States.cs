// Stand-in for the adventure state contracts: what teams, commanders, troops, partnerships and resources expose, with their small value types.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    // A stat: the value it started with and its current value (changed by what is applied to it).
    public class StatValue
    {
        public StatValue(int originalValue)
        {
            OriginalValue = originalValue;
            Value = originalValue;
        }

        public int OriginalValue { get; }
        public int Value { get; set; }

        public int GetValue()
        {
            return Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public class TeamColors
    {
        public Color Primary;
    }

    public class TeamStats
    {
        public StatValue AllDwellingIncrease = new StatValue(0);
        public StatValue SmallDwellingIncrease = new StatValue(0);
        public StatValue MediumDwellingIncrease = new StatValue(0);
        public StatValue LargeDwellingIncrease = new StatValue(0);
        public StatValue CommanderPopulationCap = new StatValue(0);
    }

    // Battle counts of a team; the adventure records every battle result it is told about.
    public class TeamStatistics
    {
        public int BattlesWon;
        public int BattlesLost;

        public int GetTotalNumberOfBattles()
        {
            return BattlesWon + BattlesLost;
        }

        public int GetTotalNumberOfBattlesWon()
        {
            return BattlesWon;
        }

        public int GetTotalNumberOfBattlesLost()
        {
            return BattlesLost;
        }
    }

    public interface ITeamResourcesState
    {
        Resource Gold { get; }
        Resource Wood { get; }
        Resource Stone { get; }
        Resource AncientAmber { get; }
        Resource Glimmerweave { get; }
        Resource CelestialOre { get; }
        Resource GetResource(ResourceType type);
        IEnumerable<Resource> GetAllResources();
        bool CanAffordResource(ResourceType type, int amount);
        bool CanAffordCost(Cost cost);
        ITeamResourcesState Copy();
    }

    public static class TeamStateExtensions
    {
        public static bool IsAiPlayer(this ITeamState team) => team.AiMode != AiMode.None;
    }

    public interface ITeamState
    {
        int Id { get; }
        string Name { get; set; }
        int Color { get; set; }
        TeamColors Colors { get; }
        int FactionIndex { get; set; }
        AiMode AiMode { get; set; }
        AiDifficulty AiDifficulty { get; set; }
        bool IsAlive { get; set; }
        ITeamResourcesState Resources { get; }
        TeamStats Stats { get; }
        TeamStatistics Statistics { get; }
        int RoundWhenLostAbilityToPurchaseCommander { get; set; }
        TeamPlayerSettings PlayerSettings { get; set; }
        bool GetIsNeutral();
        bool IsHumanPlayer();
    }

    public interface IPartnershipState
    {
        int Id { get; }
        int[] TeamsInPartnership { get; }
    }

    public class CommanderDestination
    {
        public bool HasDestination;
        public Vector2Int Point;
    }

    // Essence stored by a commander, spent when casting spells.
    public class EssenceWallet
    {
        public readonly Dictionary<EssenceType, int> Amounts = new Dictionary<EssenceType, int>();

        public int Get(EssenceType type)
        {
            return Amounts.TryGetValue(type, out var amount) ? amount : 0;
        }

        public void Add(EssenceType type, int amount)
        {
            Amounts[type] = Get(type) + amount;
        }

        public bool CanAffordToCast(ISpellDefinition spell, int times = 1)
        {
            return spell.Cost.All(cost => Get(cost.Type) >= cost.Amount * times);
        }
    }

    // What the adventure AI has decided for a commander.
    public class CommanderAiRole
    {
        public string SelectedRole;
    }

    public class CommanderAiState
    {
        public CommanderAiRole Role = new CommanderAiRole();
    }

    public interface IBacteriaOwner
    {
        List<BacteriaReference> Bacterias { get; }
    }

    public interface ICommanderState : IBacteriaOwner
    {
        int Id { get; }
        int TeamId { get; set; }
        int TeamFactionIndex { get; }
        int Faction { get; }
        CommanderReference Reference { get; }
        Vector2Int Position { get; set; }
        int MovesLeft { get; set; }
        bool IsAlive { get; set; }
        int Level { get; }
        int UnspentSkillPoints { get; set; }
        int StoredBuildingId { get; set; }
        int TurnsEndedAsDead { get; set; }
        bool DisablesWithdraw { get; }
        ICommanderStats Stats { get; }
        List<SkillReference> Skills { get; }
        int[] SpellbookQuickbar { get; set; }
        EssenceWallet EssenceWallet { get; }
        CommanderDestination Destination { get; }
        CommanderAiState Ai { get; }
        int GetLevel();
        int GetLevelOfSkill(SkillTypes skill);
        bool GetIsEmpty();
        bool IsStoredInBuilding();
        bool HasUnspentSkillPoints();
    }

    public class TroopStats
    {
        public int Size;
        public StatValue MaxTroopSize = new StatValue(0);
    }

    public interface ICommonTroopState
    {
        int Id { get; }
        TroopReference Reference { get; }
    }

    public static class TroopStateExtensions
    {
        // One reference per troop kind, with the sizes of its stacks added up, in order of first appearance.
        public static List<TroopReference> MergeTroopsIntoRefs(this IEnumerable<ITroopState> troops)
        {
            var merged = new List<TroopReference>();
            foreach (var troop in troops.Where(t => t != null))
            {
                int index = merged.FindIndex(r => r.IsSameKind(troop.Reference));
                if (index >= 0)
                {
                    merged[index] = new TroopReference(merged[index], merged[index].Size + troop.Stats.Size);
                }
                else
                {
                    merged.Add(new TroopReference(troop.Reference, troop.Stats.Size));
                }
            }
            return merged;
        }

        // How many more units fit in the stack before it reaches its maximum size.
        public static int AmountOfRoomLeft(this ITroopState troop)
        {
            return System.Math.Max(0, troop.Stats.MaxTroopSize.GetValue() - troop.Stats.Size);
        }
    }

    public interface ITroopState : ICommonTroopState
    {
        int TeamId { get; }
        int ParentId { get; }
        TroopParentType ParentType { get; }
        int FormationIndex { get; }
        TroopStats Stats { get; }
    }
}
