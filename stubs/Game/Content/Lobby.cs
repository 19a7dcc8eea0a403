// Stand-in for the game's lobby map settings: the rules a lobby picks for a game (turn timers, hostiles, multipliers) and their setting enums.
using System;

namespace SongsOfConquest.Common.Lobby
{
    // Hostile army size at the start, in percent of the map's own.
    public enum HostileInitialSize
    {
        Half = 50,
        Smaller = 75,
        Normal = 100,
        Larger = 150,
        Double = 200,
    }

    // Hostile army growth, in percent of the map's own.
    public enum HostileGrowthSpeed
    {
        None = 0,
        Slow = 50,
        Normal = 100,
        Fast = 150,
        VeryFast = 200,
    }

    public enum InitialExploration
    {
        None,
        Surroundings,
        Full,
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
        Low = 50,
        Normal = 100,
        High = 150,
        VeryHigh = 200,
    }

    // Dwelling troop growth, in percent of the normal amount.
    public enum DwellingMultiplier
    {
        Low = 50,
        Normal = 100,
        High = 150,
        VeryHigh = 200,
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
