/*
 * Declares a level-up menu that offers a list of skills for a team's commander. It resolves to a
 * nullable SkillReference and can be force-closed.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface ICommanderLevelUpMenu
    {
        public Async<SkillReference?> Open(ITeamState team, ICommanderState commander, List<SkillReference> skills);
        public void ForceClose();
    }
}
