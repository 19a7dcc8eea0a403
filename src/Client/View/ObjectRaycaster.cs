using System.Collections.Generic;
using Fennelia.Cartography;
using UnityEngine;

namespace SongsOfConquest.Client.View
{
    /// <summary>
    /// Finds the map tile under a ray by hitting the raised objects of the map (bridges, walls)
    /// before the ground.
    /// </summary>
    public interface IObjectRaycaster
    {
        /// <summary>
        /// False when the ray hits no object; otherwise the tile under the nearest hit.
        /// </summary>
        bool RaycastPoint(Ray ray, ICartographyConverter converter, out Vector2Int tile);
    }

    /// <summary>
    /// A map object's set of hit boxes for the object raycaster.
    /// </summary>
    public interface IObjectRaycasterBehavior
    {
        /// <summary>
        /// The objects whose boxes are hit; null clears them until the next Refresh.
        /// </summary>
        void SetTargets(Transform[] targets);

        /// <summary>
        /// Takes every active child of the object as a target again.
        /// </summary>
        void Refresh();
    }

    /// <summary>
    /// Hit boxes of a map object: each target is a box at its position with its world scale as
    /// size.
    /// </summary>
    public class ObjectRaycasterBehavior : MonoBehaviour, IObjectRaycasterBehavior
    {
        private Transform[] _targets = new Transform[0];

        private void Start()
        {
            Refresh();
        }

        public void SetTargets(Transform[] targets)
        {
            _targets = targets ?? new Transform[0];
        }

        public void Refresh()
        {
            var targets = new List<Transform>();
            foreach (Transform child in GetComponentsInChildren<Transform>())
            {
                if (child != transform)
                {
                    targets.Add(child);
                }
            }
            _targets = targets.ToArray();
        }

        /// <summary>
        /// The distance along the ray to the nearest box it hits.
        /// </summary>
        public bool Raycast(Ray ray, out float distance)
        {
            distance = float.MaxValue;
            bool hit = false;
            foreach (Transform target in _targets)
            {
                if (target == null || !target.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (IntersectBox(ray, target.position, target.lossyScale * 0.5f, out float enter) && enter < distance)
                {
                    distance = enter;
                    hit = true;
                }
            }
            return hit;
        }

        // Slab test of the ray against an axis-aligned box.
        private static bool IntersectBox(Ray ray, Vector3 center, Vector3 extents, out float enter)
        {
            float tMin = 0f;
            float tMax = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis];
                float direction = ray.direction[axis];
                float min = center[axis] - Mathf.Abs(extents[axis]);
                float max = center[axis] + Mathf.Abs(extents[axis]);
                if (Mathf.Abs(direction) < 1e-6f)
                {
                    if (origin < min || origin > max)
                    {
                        enter = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (min - origin) / direction;
                float t2 = (max - origin) / direction;
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax)
                {
                    enter = 0f;
                    return false;
                }
            }
            enter = tMin;
            return true;
        }
    }

    /// <summary>
    /// Casts against every active object raycaster behaviour in the loaded scenes.
    /// </summary>
    public class ObjectRaycaster : IObjectRaycaster
    {
        public bool RaycastPoint(Ray ray, ICartographyConverter converter, out Vector2Int tile)
        {
            tile = default;
            float nearest = float.MaxValue;
            bool hit = false;
            foreach (ObjectRaycasterBehavior behavior in Object.FindObjectsOfType<ObjectRaycasterBehavior>())
            {
                if (behavior.Raycast(ray, out float distance) && distance < nearest)
                {
                    nearest = distance;
                    hit = true;
                }
            }

            if (hit)
            {
                Vector3 point = ray.origin + ray.direction * nearest;
                var cell = converter.WorldToPoint(new Unity.Mathematics.float3(point.x, point.y, point.z));
                tile = new Vector2Int(cell.x, cell.y);
            }
            return hit;
        }
    }
}
