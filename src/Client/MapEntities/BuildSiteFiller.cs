/*
 * Adds a filler prefab under a build site when the entity's blocking points differ from its
 * blueprint's, choosing the prefab from the two footprint sizes.
 */
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
	public class BuildSiteFiller : MonoBehaviour
	{
		[SerializeField] private BuildSiteFillerSettings _settings;
		
		[Inject]
		private void Initialize(IClientAdventureFacade adventureFacade, IMapEntity mapEntity)
		{
			if (adventureFacade == null || mapEntity == null)
			{
				return;
			}

			var blueprint = adventureFacade.MapEntities.GetBlueprint(mapEntity.BlueprintId);
			var locationComponentBlueprint = blueprint.GetComponentBlueprint<LocationComponent>();
			var locationComponent = mapEntity.GetComponent<ILocationComponent>();
			
			if (locationComponentBlueprint == null || locationComponent == null)
			{
				return;
			}

			// Matching footprints need no filler.
			if (locationComponentBlueprint.LocalBlockingPoints.SequenceEqual(locationComponent.LocalBlockingPoints))
			{
				return;
			}

			// Two points gives smallOnMedium. Four points gives smallOnLarge when the blueprint
			// had one point, and mediumOnLarge otherwise. Any other count adds nothing.
			switch (locationComponent.LocalBlockingPoints.Length)
			{
				case 2:
				{
					Instantiate(_settings.smallOnMedium, transform);					
					break;
				}
				case 4:
				{
					Instantiate(locationComponentBlueprint.LocalBlockingPoints.Count == 1 ? _settings.smallOnLarge : _settings.mediumOnLarge, transform);
					break;
				}
			}
		}
	}
}
