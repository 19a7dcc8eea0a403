using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Conversions between the engine's and the maths package's vectors, and small helpers on
    /// colours, cameras and transforms.
    /// </summary>
    public static class ClientExtensions
    {
        public static int2 ToInt2(this Vector2Int value)
        {
            return new int2(value.x, value.y);
        }

        public static Vector2Int ToVector2Int(this int2 value)
        {
            return new Vector2Int(value.x, value.y);
        }

        public static Vector3 ToVector3(this float3 value)
        {
            return new Vector3(value.x, value.y, value.z);
        }

        /// <summary>
        /// The colour with the given channels replaced.
        /// </summary>
        public static Color With(this Color color, float? r = null, float? g = null, float? b = null, float? alpha = null)
        {
            return new Color(r ?? color.r, g ?? color.g, b ?? color.b, alpha ?? color.a);
        }

        /// <summary>
        /// The part of the ground plane (y = 0) the camera sees, in world x and z. Corners whose
        /// view ray misses the ground are left out.
        /// </summary>
        public static Rect GetRect(this Camera camera)
        {
            var ground = new Plane(Vector3.up, Vector3.zero);
            bool any = false;
            float xMin = 0f, xMax = 0f, zMin = 0f, zMax = 0f;
            foreach (Vector2 corner in new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) })
            {
                Ray ray = camera.ViewportPointToRay(new Vector3(corner.x, corner.y, 0f));
                if (!ground.Raycast(ray, out float enter))
                {
                    continue;
                }
                Vector3 hit = ray.origin + ray.direction * enter;
                xMin = any ? Mathf.Min(xMin, hit.x) : hit.x;
                xMax = any ? Mathf.Max(xMax, hit.x) : hit.x;
                zMin = any ? Mathf.Min(zMin, hit.z) : hit.z;
                zMax = any ? Mathf.Max(zMax, hit.z) : hit.z;
                any = true;
            }
            return new Rect(xMin, zMin, xMax - xMin, zMax - zMin);
        }

        /// <summary>
        /// The first transform below root, searched breadth first, whose tag is the given one.
        /// </summary>
        public static Transform FindChildWithTag(this Transform root, string tag)
        {
            var queue = new System.Collections.Generic.Queue<Transform>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                Transform current = queue.Dequeue();
                for (int i = 0; i < current.childCount; i++)
                {
                    Transform child = current.GetChild(i);
                    if (child.CompareTag(tag))
                    {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Puts the transform back at its parent's origin with no rotation and unit scale.
        /// </summary>
        public static void Reset(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
}
