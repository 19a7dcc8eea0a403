// Stand-in for the command that raises a building on a town's build site: carried out on the server's adventure state; the town's own blueprint raised on its site is the town's next level.
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Gamestate
{
    public class BuildOnBuildSiteCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int BuildSiteId;
            public int BuildingBlueprintId;

            public Request(int buildSiteId, int buildingBlueprintId)
            {
                BuildSiteId = buildSiteId;
                BuildingBlueprintId = buildingBlueprintId;
            }
        }

        // The town that owns the site rises a level, up to its last; its level nodes hear of it through the town's level, the HUD through the construction completed on the site.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                IMapEntity site = _facade.MapEntities.Get(request.BuildSiteId);
                IMapEntity town = _facade.MapEntities.GetParentEntity(request.BuildSiteId);
                if (site == null || !site.HasComponent<IIsBuildSiteComponent>() || town == null || town.BlueprintId != request.BuildingBlueprintId
                    || _facade.MapEntities.GetOwningTeamId(town.Id) != _facade.MapEntities.GetOwningTeamId(site.Id))
                {
                    return;
                }
                if (town.TryGetComponent(out ILevelComponent level) && level is EntityLevel levels && level.Level < level.MaxLevel)
                {
                    levels.SetLevel(level.Level + 1);
                    _facade.CommandsState.RaiseConstructionCompleted(site.Id);
                }
            }
        }
    }
}
