/*
 * Places pooled copies of a configured prefab on grid points, using the cartography converter for
 * map checks and world positions. Each distinct prefab asset gets its own pool on first use, kept
 * in a dictionary, and every spawned object sits under one hidden parent. Set only adds objects,
 * so they accumulate across calls until Clear recycles every pool. Dispose disposes all pools and
 * empties the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Utilities;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    public class GridPrefabRenderer : IGridPrefabRenderer, IDisposable
    {
        private readonly ICartographyConverter _converter;
        private readonly Transform _parent;
        /// <summary>
        /// Keyed by the prefab asset itself, so two settings that reference the same prefab share
        /// one pool.
        /// </summary>
        private readonly Dictionary<GameObject, SimplePool<GameObject>> _prefabToPool = new Dictionary<GameObject, SimplePool<GameObject>>();

        public GridPrefabRenderer(ICartographyConverter converter)
        {
            _converter = converter;
            // Parent for every spawned copy; HideInHierarchy keeps it out of the editor Hierarchy
            // window.
            _parent = new GameObject("GridPrefabRenderer").transform;
            _parent.hideFlags = HideFlags.HideInHierarchy;
        }

        /// <summary>
        /// Returns every handed-out object to its pool but keeps the pools, so later Set calls
        /// reuse those objects.
        /// </summary>
        public void Clear()
        {
            foreach (var prefabAndPool in _prefabToPool)
            {
                prefabAndPool.Value.RecycleAll();
            }
        }

        public void Set(int2 origin, int2[] points, GridPrefabSettings settings)
        {
            // Disabled settings spawn nothing and take nothing from any pool.
            if (!settings.enabled)
            {
                return;
            }

            for (var index = 0; index < points.Length; index++)
            {
                var point = points[index];
                // Points outside the map are skipped, and CanDraw can also drop interior points
                // when the type is not All.
                if (_converter.IsWithinMap(point) && CanDraw(points, point, settings.type))
                {
                    var prefab = TakePrefab(settings.prefab);
                    prefab.transform.position = _converter.PointToWorld(point);
                    prefab.transform.localScale = Vector3.one * settings.scale;
                    // Added after the position is assigned, so the object sits offset world units
                    // above the converted point.
                    prefab.transform.position += Vector3.up * settings.offset;
                    prefab.gameObject.layer = settings.layer;
                    prefab.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// With All, every point qualifies; otherwise a point qualifies only if at least one of its
        /// neighbours is missing from points, so a filled area gets prefabs only along its rim.
        /// </summary>
        private bool CanDraw(int2[] points, int2 point, GridPrefabType type)
        {
            if (type == GridPrefabType.All)
            {
                return true;
            }

            var neighbours = _converter.NeighbouringPoints(point);
            for (var index = 0; index < neighbours.Length; index++)
            {
                var neighbour = neighbours[index];
                // A neighbour equal to (0,0) never counts as lying outside the area.
                if (!math.all(neighbour == 0) && !points.Contains(neighbour))
                {
                    return true;
                }
            }

            return false;
        }

        private GameObject TakePrefab(GameObject prefab)
        {
            // The first request for a prefab creates its pool, whose factory instantiates the
            // prefab inactive at the world origin under the hidden parent; Set then positions and
            // activates it.
            if (!_prefabToPool.ContainsKey(prefab))
            {
                _prefabToPool.Add(prefab, new SimplePool<GameObject>(() =>
                {
                    var spawnedPrefab = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity, _parent);
                    spawnedPrefab.SetActive(false);
                    return spawnedPrefab;
                }, 0, true, PoolActivator, PoolDeactivator, PoolDestructor));
            }

            return _prefabToPool[prefab].Take();
        }

        /// <summary>
        /// The pool's callbacks show an object when it is taken, hide it when recycled, and destroy
        /// it when the pool disposes it.
        /// </summary>
        private void PoolActivator(GameObject gameObject)
        {
            gameObject.SetActive(true);
        }

        private void PoolDeactivator(GameObject gameObject)
        {
            gameObject.SetActive(false);
        }

        private void PoolDestructor(GameObject gameObject)
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// After this the dictionary is empty, so any later Set would create fresh pools.
        /// </summary>
        public void Dispose()
        {
            foreach (var prefabAndPool in _prefabToPool)
            {
                prefabAndPool.Value.Dispose();
            }
            _prefabToPool.Clear();
        }
    }
}
