/*
 * Declares a pooled HUD entry that groups objectives. It reports whether it handles an objective
 * or a group name, adds, removes and updates objectives, refreshes its text, and moves itself
 * first or last among its siblings.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Objectives;

namespace SongsOfConquest.Client.Adventure.UI
{
    public interface IObjectivesHUDEntry : IPoolable
    {
        /// <summary>
        /// The count lets callers notice an entry left empty after RemoveObjective.
        /// </summary>
        int ObjectivesCount { get; }
        bool HandlesObjective(Objective objective);
        bool HandlesObjectiveGroup(string groupName);
        void AddObjective(Objective objective);
        void RemoveObjective(Objective objective);
        void UpdateObjective(Objective objective);
        void RefreshText();
        void MakeLastSibling();
        void MakeFirstSibling();
        bool CanBeCompleted { get;  }
        bool IsLoseCondition { get; }
        bool IsOptional { get; }
    }
}
