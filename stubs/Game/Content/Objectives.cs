// Stand-in for the game's objectives: a level's objectives with their progress, and the providers that list them per team.
using System.Collections.Generic;
using System.Linq;

namespace SongsOfConquest.Common.Objectives
{
    public enum ObjectiveProgressType
    {
        None,
        COUNT,
        COUNT_TEXT,
        Fraction,
        PERCENTAGE,
        Percent,
        Custom,
    }

    // One objective of a team: what it asks and how far along it is.
    public class Objective
    {
        public string identifier;
        public string name;
        public string objectiveGroup;
        public ObjectiveProgressType progressType;
        public string progressText;
        public int currentValue;
        public int maxValue;
        public bool optional;
        public bool canBeCompleted = true;
        public bool isLoseCondition;

        // Done share: 1 when complete; with no maximum, complete once any value is reached.
        public float progress => maxValue > 0 ? (float)currentValue / maxValue : currentValue > 0 ? 1f : 0f;

        public void CopyTo(Objective other)
        {
            other.identifier = identifier;
            other.name = name;
            other.objectiveGroup = objectiveGroup;
            other.progressType = progressType;
            other.progressText = progressText;
            other.currentValue = currentValue;
            other.maxValue = maxValue;
            other.optional = optional;
            other.canBeCompleted = canBeCompleted;
            other.isLoseCondition = isLoseCondition;
        }
    }

    public interface IObjectiveProvider
    {
        IEnumerable<Objective> GetAllForTeam(int teamId);
    }

    // Objectives kept per team in memory.
    public class ObjectiveProvider : IObjectiveProvider
    {
        private readonly Dictionary<int, List<Objective>> _objectives = new Dictionary<int, List<Objective>>();

        public void Add(int teamId, Objective objective)
        {
            if (!_objectives.TryGetValue(teamId, out List<Objective> list))
            {
                list = new List<Objective>();
                _objectives[teamId] = list;
            }
            list.Add(objective);
        }

        public IEnumerable<Objective> GetAllForTeam(int teamId)
        {
            return _objectives.TryGetValue(teamId, out List<Objective> list) ? list.ToList() : Enumerable.Empty<Objective>();
        }
    }
}
