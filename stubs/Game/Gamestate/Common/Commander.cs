// Stand-in for the commander stats and level rules: plain stat values and a fixed experience curve.
namespace SongsOfConquest.Common.Gamestate.Commander
{
    public interface ICommanderStats
    {
        StatValue Offense { get; }
        StatValue Defense { get; }
        StatValue Movement { get; }
        StatValue ViewRadius { get; }
        int Experience { get; }
        StatValue Command { get; }
        StatValue SpellDamagePowerPercent { get; }
    }

    public class CommanderStats : ICommanderStats
    {
        public StatValue Offense { get; set; } = new StatValue(0);
        public StatValue Defense { get; set; } = new StatValue(0);
        public StatValue Movement { get; set; } = new StatValue(0);
        public StatValue ViewRadius { get; set; } = new StatValue(0);
        public int Experience { get; set; }
        public StatValue Command { get; set; } = new StatValue(0);
        public StatValue SpellDamagePowerPercent { get; set; } = new StatValue(0);

        public CommanderStats Copy()
        {
            return new CommanderStats
            {
                Offense = Copy(Offense),
                Defense = Copy(Defense),
                Movement = Copy(Movement),
                ViewRadius = Copy(ViewRadius),
                Experience = Experience,
                Command = Copy(Command),
                SpellDamagePowerPercent = Copy(SpellDamagePowerPercent)
            };
        }

        private static StatValue Copy(StatValue stat)
        {
            return new StatValue(stat.OriginalValue) { Value = stat.Value };
        }
    }

    // Each level costs 1000 experience more than the one before it (level 2 at 1000, level 3 at 3000, ...).
    public static class CommanderLevelUtility
    {
        private const int ExperienceStep = 1000;

        public static int GetExperienceForLevel(int level)
        {
            int steps = level - 1;
            return steps <= 0 ? 0 : ExperienceStep * steps * (steps + 1) / 2;
        }

        public static int GetLevelFromExperience(int experience)
        {
            int level = 1;
            while (GetExperienceForLevel(level + 1) <= experience)
            {
                level++;
            }
            return level;
        }
    }

    public class CommanderDescription
    {
        public string NameKey;
    }

    public class CommanderDetails : SongsOfConquest.Common.Details.IDetails
    {
        public CommanderDescription Description = new CommanderDescription();

        public SongsOfConquest.Common.Details.DetailsFrame Frame => SongsOfConquest.Common.Details.DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public void Draw(SongsOfConquest.Common.Details.IDetailsDrawer drawer, SongsOfConquest.Common.Localization.ILocalizationHandler loc)
        {
            drawer.AddHeaderDivider(loc.GetText(Description.NameKey));
        }
    }
}

namespace SongsOfConquest.Common.Levels
{
    public static class ExperienceLevelExtensions
    {
        public static int GetLevelFromExperience(this int experience)
        {
            return SongsOfConquest.Common.Gamestate.Commander.CommanderLevelUtility.GetLevelFromExperience(experience);
        }
    }
}
