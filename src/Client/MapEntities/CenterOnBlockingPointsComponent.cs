/*
 * Shifts this object on the world XZ plane by comparing the centre of the blueprint's blocking
 * points with the centre of the entity's own blocking points. Each centre comes from GetBounds,
 * which converts the grid min and max corners to world space. Setup stops without moving the
 * object when an injected dependency, the location blueprint or the override data is missing.
 */
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using Fennelia.Cartography;
using SongsOfConquest.Common.Entities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
	public class CenterOnBlockingPointsComponent : MonoBehaviour
	{
		[Inject]
		public void Initialize(IClientAdventureFacade adventureFacade, ICartographyConverter converter, IMapEntity mapEntity)
		{
			if (adventureFacade == null || converter == null || mapEntity == null)
			{
				return;
			}

			var blueprint = adventureFacade.MapEntities.GetBlueprint(mapEntity.BlueprintId);
			var locationComponentBlueprint = blueprint.GetComponentBlueprint<LocationComponent>();
			
			if (locationComponentBlueprint == null)
			{
				return;
			}

			var data = mapEntity.GetComponentOverridableData<LocationComponentOverridableData>();
			if (data == null)
			{
				return;
			}
			
			// Each point list must be non-empty, as Min and Max throw on an empty sequence.
			var blueRuneBounds = GetBounds(locationComponentBlueprint.LocalBlockingPoints.ToArray(), converter);
			var componentBounds = GetBounds(data.LocalBlockingPoints.ToArray(), converter);			
			// The centre is min plus half the extent: bounds (0,0,4,2) give (2,1).
			var blueRuneCenter = blueRuneBounds.xy + ( blueRuneBounds.zw - blueRuneBounds.xy ) / 2;
			var componentCenter = componentBounds.xy + (componentBounds.zw - componentBounds.xy) / 2;
			
			// Only half the centre difference is applied, and Y is unchanged: centres 2 units
			// apart in x move the object 1 unit.
			var delta = new Vector3(componentCenter.x - blueRuneCenter.x, 0, componentCenter.y - blueRuneCenter.y) / 2;

			transform.position += delta;
		}

		private float4 GetBounds(Vector2Int[] blockingPoints, ICartographyConverter converter)
		{
			var minX = blockingPoints.Min(x => x.x);
			var maxX = blockingPoints.Max(x => x.x);
			var minY = blockingPoints.Min(x => x.y);
			var maxY = blockingPoints.Max(x => x.y);
			var min = converter.PointToWorld(new int2(minX, minY));
			var max = converter.PointToWorld(new int2(maxX, maxY));
			
			// Packs world min x, min z, max x and max z; world y is dropped.
			return new float4(min.x, min.z, max.x, max.z);			
		}
	}
}
