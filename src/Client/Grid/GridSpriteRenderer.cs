/*
 * Draws sets of grid points as flat sprite objects taken from a pool and kept under a parent
 * hidden from the hierarchy. Set takes a point array and a GridSpriteSettings block. It skips
 * points off the map and, for non-filled types, points with no neighbour outside the set, then
 * places one sprite on each remaining cell. Sprites from successive Set calls accumulate until
 * Clear returns them all to the pool. Dispose tears the pool down.
 */
using System;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Utilities;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
	public class GridSpriteRenderer : IGridSpriteRenderer
	{
		readonly ICartographyConverter _converter;

		readonly Transform _parent;
		readonly SimplePool<SpriteRenderer> _pool;

		public GridSpriteRenderer(ICartographyConverter converter)
		{
			_converter = converter;

			_parent = new GameObject("GridSpriteRenderer").transform;
			_parent.hideFlags = HideFlags.HideInHierarchy;

			// The activator and deactivator only toggle the GameObject's active state; the
			// destructor destroys the object.
			_pool = new SimplePool<SpriteRenderer>(PoolCreator, 32, true, PoolActivator, PoolDeactivator, PoolDestructor);
		}

		SpriteRenderer PoolCreator()
		{
			var go = new GameObject("Grid Sprite");
			go.transform.SetParent(_parent);
			// A rotation of 90 degrees about X lays the sprite in the horizontal plane.
			go.transform.rotation = Quaternion.Euler(90, 0, 0);
			// Objects start inactive and are only enabled when the pool hands them out.
			go.SetActive(false);
			go.hideFlags = HideFlags.HideInHierarchy;

			return go.AddComponent<SpriteRenderer>();
		}

		void PoolActivator(SpriteRenderer spriteRenderer) => spriteRenderer.gameObject.SetActive(true);
		void PoolDeactivator(SpriteRenderer spriteRenderer) => spriteRenderer.gameObject.SetActive(false);
		void PoolDestructor(SpriteRenderer spriteRenderer)
		{
			// Unity's null comparison also catches a renderer whose object was already destroyed,
			// so Destroy is not called on it again.
			if (spriteRenderer != null)
			{
				UnityEngine.Object.Destroy(spriteRenderer.gameObject);
			}
		}

		/// <summary>
		/// Sprites are recycled, not destroyed, so the next Set reuses the same objects.
		/// </summary>
		public void Clear() => _pool.RecycleAll();

		public void Set(int2 origin, int2[] points, GridSpriteSettings settings)
		{
			Set(origin, points, settings, settings.color);
		}

		public void Set(int2 origin, int2[] points, GridSpriteSettings settings, Color color)
		{
			if (!settings.enabled)
				return;

			// With allowColorOverride false, a passed colour such as red is discarded and
			// settings.color is used instead.
			color = settings.allowColorOverride ? color : settings.color;
			for (var i = 0; i < points.Length; i++)
			{
				var point = points[i];
				if (!_converter.IsWithinMap(point) || !CanDraw(points, point, settings.type))
				{
					continue;
				}

				var spriteObj = _pool.Take();

				spriteObj.transform.position = _converter.PointToWorld(point);
				spriteObj.sprite = settings.sprite;
				spriteObj.material = settings.material;
				spriteObj.color = color;
				spriteObj.transform.localScale = Vector3.one * settings.scale;
				// The offset is added after the position is assigned; doing it earlier would be
				// overwritten by the line that places the sprite on the cell.
				spriteObj.transform.position += Vector3.up * settings.offset;
				spriteObj.gameObject.layer = settings.layer;
			}
		}

		/// <summary>
		/// Outline test. For example, in a solid 3x3 block the centre point has all neighbours
		/// inside the set and is skipped, while every border point has at least one outside
		/// neighbour and is drawn. Neighbours equal to (0,0) never count as outside. Contains is a
		/// linear scan of points for each neighbour.
		/// </summary>
		bool CanDraw(int2[] points, int2 point, GridSpriteType type)
		{
			if (type == GridSpriteType.Filled)
			{
				return true;
			}

			var neighbouringPoints = _converter.NeighbouringPoints(point);
			for (var i = 0; i < neighbouringPoints.Length; i++)
			{
				var neighbouringPoint = neighbouringPoints[i];
				if (!neighbouringPoint.Equals(int2.zero) && !points.Contains(neighbouringPoint))
				{
					return true;
				}
			}

			return false;
		}

		public void Dispose() => _pool.Dispose();
	}
}
