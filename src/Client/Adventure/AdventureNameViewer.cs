/*
 * Puts a name label over each adventure map entity that has both a custom name key and a spawned
 * view. The label shows the localized key and is anchored to the view's menu node. Initialize
 * spawns every label in one pass, and entities missing a name or a view are skipped.
 */
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // The name labels over the adventure map's named entities: each entity with a custom name and a view gets one.
    public class AdventureNameViewer : AbstractNameViewer
    {
        private readonly IClientAdventureFacade _facade;
        private readonly IMapEntityViewManager _views;
        private readonly ILocalizationHandler _localization;

        public AdventureNameViewer(Canvas canvas, IUIPool<INameView> pool, IClientAdventureFacade facade, IMapEntityViewManager views, ILocalizationHandler localization) : base(canvas, pool, false)
        {
            _facade = facade;
            _views = views;
            _localization = localization;
        }

        public override void Initialize()
        {
            SpawnAll();
        }

        public void SetInfoModeOff()
        {
            // Info mode is turned off by passing false to the base class's forced name creation.
            ToggleForceCreateNames(false);
        }

        protected override void SpawnAll()
        {
            foreach (IMapEntity entity in _facade.MapEntities.All)
            {
                // Both tests must pass; an entity whose view does not exist yet gets no label in
                // this pass.
                if (entity.TryGetCustomNameKey(out string key) && _views.TryGetView(entity.Id, out IMapEntityView view))
                {
                    SpawnName(entity.Id, _localization.GetText(key), view.MenuNode, false, Color.white);
                }
            }
        }
    }
}
