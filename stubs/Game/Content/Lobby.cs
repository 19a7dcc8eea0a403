// Stand-in for the game's lobby map settings: the rules a lobby picks for a game (turn timers, hostiles, multipliers) and their setting enums.
using System;

namespace SongsOfConquest.Common.Lobby
{
    // Hostile army size at the start, in percent of the map's own.
    public enum HostileInitialSize
    {
        Normal = 100,
    }

    // Hostile army growth, in percent of the map's own.
    public enum HostileGrowthSpeed
    {
        Normal = 100,
    }

    public enum InitialExploration
    {
        None,
    }

    public enum ForceQuickBattleSetting
    {
        None,
        ForceNone = None,
        NeutralArmies,
        All,
    }

    // Resource income, in percent of the normal amount.
    public enum ResourcesMultiplier
    {
        Normal = 100,
    }

    // Dwelling troop growth, in percent of the normal amount.
    public enum DwellingMultiplier
    {
        Normal = 100,
    }

    // The rules a lobby sets for its game; times are in seconds.
    [Serializable]
    public class MapSettings
    {
        public uint RandomSeed;
        public bool SimultaneousTurns;
        public bool HumansFightForHostiles;
        public ForceQuickBattleSetting ForceQuickbattles;
        public ResourcesMultiplier ResourcesMultiplier = ResourcesMultiplier.Normal;
        public DwellingMultiplier DwellingMultiplier = DwellingMultiplier.Normal;
        public int WielderCap;
        public HostileInitialSize HostileInitialSize = HostileInitialSize.Normal;
        public HostileGrowthSpeed HostileGrowthRate = HostileGrowthSpeed.Normal;
        public InitialExploration InitialExploration;
        public bool DisableRandomEvents;
        public bool TurnTimesEnabled;
        public int TurnTimeBase;
        public int TurnTimePerCommander;
        public int TurnTimePerTown;
        public int TurnTimeMax;
        public int TurnTimeIfPreviouslyTimedOut;
        public int TurnTimeBattleNoStrike;
        public int TurnTimeBattleWithStrike;

        public void CopyFrom(MapSettings other)
        {
            RandomSeed = other.RandomSeed;
            SimultaneousTurns = other.SimultaneousTurns;
            HumansFightForHostiles = other.HumansFightForHostiles;
            ForceQuickbattles = other.ForceQuickbattles;
            ResourcesMultiplier = other.ResourcesMultiplier;
            DwellingMultiplier = other.DwellingMultiplier;
            WielderCap = other.WielderCap;
            HostileInitialSize = other.HostileInitialSize;
            HostileGrowthRate = other.HostileGrowthRate;
            InitialExploration = other.InitialExploration;
            DisableRandomEvents = other.DisableRandomEvents;
            TurnTimesEnabled = other.TurnTimesEnabled;
            TurnTimeBase = other.TurnTimeBase;
            TurnTimePerCommander = other.TurnTimePerCommander;
            TurnTimePerTown = other.TurnTimePerTown;
            TurnTimeMax = other.TurnTimeMax;
            TurnTimeIfPreviouslyTimedOut = other.TurnTimeIfPreviouslyTimedOut;
            TurnTimeBattleNoStrike = other.TurnTimeBattleNoStrike;
            TurnTimeBattleWithStrike = other.TurnTimeBattleWithStrike;
        }
    }
}
