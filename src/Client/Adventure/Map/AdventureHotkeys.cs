using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Client.Adventure.Map
{
    // Checks behind the adventure's gamepad shortcuts.
    public static class AdventureHotkeys
    {
        // The town has a build site of its own, where the build shortcut can place a building.
        public static bool HasValidBuildSite(IClientAdventureFacade facade, int entityId)
        {
            return facade.MapEntities.GetChildEntities(entityId).Any(child => child.HasComponent<IIsBuildSiteComponent>());
        }
    }
}
