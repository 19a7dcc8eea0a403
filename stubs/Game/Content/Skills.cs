// Stand-in for the game's skills: skill references, skill definitions with their levels, and the skill lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Skills
{
    public enum SkillVariant
    {
        Normal,
        Power,
    }

    // A skill at a level.
    [Serializable]
    public struct SkillReference : IEquatable<SkillReference>
    {
        public SkillTypes Skill;
        public int Level;

        public SkillReference(SkillTypes skill, int level = 1)
        {
            Skill = skill;
            Level = level;
        }

        public string GetLocalizationNameKey()
        {
            return SkillReferenceUtility.GetLocalizationNameKey(this);
        }

        public bool Equals(SkillReference other)
        {
            return Skill == other.Skill && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            return obj is SkillReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Skill, Level);
        }
    }

    public static class SkillReferenceUtility
    {
        public static string GetLocalizationNameKey(SkillReference skill)
        {
            return "Skills/" + skill.Skill + "/Name";
        }

        public static string GetLocalizationDescriptionKey(SkillReference skill)
        {
            return "Skills/" + skill.Skill + "/Description";
        }
    }

    public class SkillBacteria
    {
        public BacteriaTypes Type;
        public BacteriaDuration Duration = new BacteriaDuration(BacteriaDurationType.Permanent, 0);
    }

    public interface ISkillLevelDefinition
    {
        List<SkillBacteria> Bacterias { get; }
    }

    public class SkillLevelDefiniton : ISkillLevelDefinition
    {
        public List<SkillBacteria> Bacterias { get; } = new List<SkillBacteria>();
    }

    public interface ISkillDefinition
    {
        int Id { get; }
        SkillVariant Variant { get; }
        Sprite Icon { get; }
        ISkillLevelDefinition GetDefinitionForLevel(int level);
    }

    // A plain skill definition: one level definition per level, set by whoever creates it.
    public class SkillDefinition : ISkillDefinition
    {
        public SkillDefinition(SkillTypes skill, SkillVariant variant)
        {
            Id = (int)skill;
            Variant = variant;
        }

        public int Id { get; }
        public SkillVariant Variant { get; }
        public Sprite Icon { get; set; }
        public List<ISkillLevelDefinition> Levels { get; } = new List<ISkillLevelDefinition>();

        public ISkillLevelDefinition GetDefinitionForLevel(int level)
        {
            int index = level - 1;
            return index >= 0 && index < Levels.Count ? Levels[index] : new SkillLevelDefiniton();
        }
    }

    public class SkillDetails : IDetails
    {
        public SkillReference Skill;

        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeader(loc.GetText(SkillReferenceUtility.GetLocalizationNameKey(Skill)));
            drawer.AddText(loc.GetText(SkillReferenceUtility.GetLocalizationDescriptionKey(Skill)));
        }
    }

    public interface ISkillLookup
    {
        IEnumerable<ISkillDefinition> AllSkills { get; }
        ISkillDefinition GetDefinition(SkillReference skill);
        SkillDetails GetDetails(SkillReference skill, ICommanderStats stats);
        List<SkillReference> GetChoosableSkills(ITeamsFacade teams, ICommanderState commander, int randomSeed, bool forceSkillDropCurve);
    }

    // The skills known to the game: empty until something adds to it.
    public class SkillLookup : ISkillLookup
    {
        private readonly List<ISkillDefinition> _definitions = new List<ISkillDefinition>();

        public IEnumerable<ISkillDefinition> AllSkills => _definitions;

        public void Add(ISkillDefinition definition)
        {
            _definitions.Add(definition);
        }

        public ISkillDefinition GetDefinition(SkillReference skill)
        {
            return _definitions.FirstOrDefault(x => x.Id == (int)skill.Skill);
        }

        public SkillDetails GetDetails(SkillReference skill, ICommanderStats stats)
        {
            return new SkillDetails { Skill = skill };
        }

        // Every known skill the commander could take next: one level above what it has.
        public List<SkillReference> GetChoosableSkills(ITeamsFacade teams, ICommanderState commander, int randomSeed, bool forceSkillDropCurve)
        {
            return _definitions.Select(x => new SkillReference((SkillTypes)x.Id, commander.GetLevelOfSkill((SkillTypes)x.Id) + 1)).ToList();
        }
    }
}
