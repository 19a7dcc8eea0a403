/*
 * Drives the level controller from the number of teams using a marketplace. It polls once per
 * second, and only when the entity has a marketplace component.
 */
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class MarketplaceLevelController : LevelController
    {
        private IMarketplaceComponent _marketplaceComponent;

        protected override void HandleInitialize()
        {
            base.HandleInitialize();
            _marketplaceComponent = _mapEntity != null ? _mapEntity.GetComponent<IMarketplaceComponent>() : null;

            if (_marketplaceComponent == null)
            {
                return;
            }

            InvokeRepeating("UpdateMarketplaceCount", 0f, 1f);
        }

        private void UpdateMarketplaceCount()
        {
            // The count is clamped to 1 through 5, so three teams give level 3 and eight teams
            // give level 5.
            var count = Mathf.Clamp(_marketplaceComponent.GetTeamCount(), 1, 5);
            HandleLevelSet(_previousLevel, count);
        }
    }
}
