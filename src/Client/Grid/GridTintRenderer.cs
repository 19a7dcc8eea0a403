/*
 * Shows grid points by writing per-cell colours into the map manager's colour data instead of
 * spawning objects. Set writes the RGB of the chosen colour for each point that passes the same
 * bounds and outline tests used for sprites, then applies once. Clear resets every cell to zero
 * and applies. The _hasBeenWrittenTo flag lets Clear skip the full-map pass when nothing has been
 * written since the last clear.
 */
using Fennelia.Cartography;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
	public class GridTintRenderer : IGridTintRenderer
	{
		readonly IMapManager _mapManager;
		readonly ICartographyConverter _converter;
		/// <summary>
		/// Stays true across Set calls until Clear, so a Set that writes nothing still applies if
		/// an earlier Set wrote.
		/// </summary>
		bool _hasBeenWrittenTo;

		public GridTintRenderer(IMapManager mapManager, ICartographyConverter converter)
		{
			_mapManager = mapManager;
			_converter = converter;
		}

		public void Clear()
		{
			if (!_hasBeenWrittenTo)
				return;

			// This visits Width * Height cells, for example 64 * 64 = 4096 SetColor calls,
			// followed by one Apply.
			for (var x = 0; x < _mapManager.Width; x++)
			{
				for (var y = 0; y < _mapManager.Height; y++)
				{
					_mapManager.SetColor(new Vector2Int(x, y), float3.zero);
				}
			}
			_mapManager.Apply(true);
			_hasBeenWrittenTo = false;
		}

		public void Set(int2 origin, int2[] points, GridTintSettings settings)
		{
			Set(origin, points, settings, settings.color);
		}

		public void Set(int2 origin, int2[] points, GridTintSettings settings, Color color)
		{
			if(!settings.enabled)
				return;

			// Same rule as for sprites: without override permission, the settings colour wins.
			color = settings.allowColorOverride ? color : settings.color;
			for (var i = 0; i < points.Length; i++)
			{
				var point = points[i];
				if (!_converter.IsWithinMap(point) || !CanDraw(points, point, settings.type))
				{
					continue;
				}

				// Only RGB is stored; the colour's alpha is dropped.
				var c = new float3(color.r, color.g, color.b);
				_mapManager.SetColor(new Vector2Int(point.x, point.y), c);
				_hasBeenWrittenTo = true;
			}

			if(_hasBeenWrittenTo)
				_mapManager.Apply(true);
		}

		bool CanDraw(int2[] points, int2 point, GridTintType type)
		{
			if (type == GridTintType.Filled)
				return true;

			var neighbouringPoints = _converter.NeighbouringPoints(point);
			for (var i = 0; i < neighbouringPoints.Length; i++)
			{
				var neighbouringPoint = neighbouringPoints[i];
				// math.all reduces the component-wise int2 comparison to one bool; neighbours at
				// (0,0) are ignored.
				if (!math.all(neighbouringPoint == int2.zero) && !System.Linq.Enumerable.Contains(points, neighbouringPoint))
					return true;
			}

			return false;
		}
	}
}
