// Stand-in for the engine's Camera, GeometryUtility and RectTransformUtility: a pinhole or orthographic camera over the full screen with real point mapping and frustum tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> EnabledCameras = new List<Camera>();

        [SerializeField] private float cameraFieldOfView = 60f;
        [SerializeField] private bool cameraOrthographic;
        [SerializeField] private float cameraOrthographicSize = 5f;
        [SerializeField] private int cameraCullingMask = -1;
        [SerializeField] private bool hasCustomCullingMatrix;
        [SerializeField] private Matrix4x4 customCullingMatrix;

        /// <summary>
        /// Clip planes are fixed here; Unity's nearClipPlane and farClipPlane are settable and only
        /// default to these values.
        /// </summary>
        internal const float NearClip = 0.3f;
        internal const float FarClip = 1000f;

        // The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in EnabledCameras)
                {
                    if (!camera || !camera.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    // The untagged fallback is stub behaviour; Unity's Camera.main gives null when
                    // no enabled camera is tagged MainCamera.
                    first ??= camera;
                }
                return first;
            }
        }

        public float fieldOfView
        {
            get => cameraFieldOfView;
            set => cameraFieldOfView = value;
        }

        public bool orthographic
        {
            get => cameraOrthographic;
            set => cameraOrthographic = value;
        }

        public float orthographicSize
        {
            get => cameraOrthographicSize;
            set => cameraOrthographicSize = value;
        }

        public int cullingMask
        {
            get => cameraCullingMask;
            set => cameraCullingMask = value;
        }

        // Engine convention: view space looks down -Z.
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.Rotate(Quaternion.Inverse(transform.rotation)) * Matrix4x4.Translate(-transform.position);

        public Matrix4x4 cullingMatrix
        {
            get => hasCustomCullingMatrix ? customCullingMatrix : ProjectionMatrix() * worldToCameraMatrix;
            set
            {
                customCullingMatrix = value;
                hasCustomCullingMatrix = true;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtentsAt(local.z);
            float ndcX = half.x != 0f ? local.x / half.x : 0f;
            float ndcY = half.y != 0f ? local.y / half.y : 0f;
            return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, local.z);
        }

        // position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorld(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return ViewportPointToRay(ScreenToViewportPoint(pos));
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 near = ViewportToWorld(pos.x, pos.y, NearClip);
            Vector3 direction = cameraOrthographic ? transform.forward : near - transform.position;
            return new Ray(near, direction);
        }

        internal Vector3 ViewportToWorld(float viewportX, float viewportY, float depth)
        {
            Vector2 half = HalfExtentsAt(depth);
            var local = new Vector3((viewportX * 2f - 1f) * half.x, (viewportY * 2f - 1f) * half.y, depth);
            return transform.position + transform.rotation * local;
        }

        internal float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // Half width and half height of the visible area at the given depth.
        private Vector2 HalfExtentsAt(float depth)
        {
            float halfHeight = cameraOrthographic
                ? cameraOrthographicSize
                : depth * (float)Math.Tan(cameraFieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * Aspect, halfHeight);
        }

        private Matrix4x4 ProjectionMatrix()
        {
            if (cameraOrthographic)
            {
                float h = cameraOrthographicSize;
                return Matrix4x4.Ortho(-h * Aspect, h * Aspect, -h, h, NearClip, FarClip);
            }
            float f = 1f / (float)Math.Tan(cameraFieldOfView * 0.5f * Mathf.Deg2Rad);
            var m = new Matrix4x4
            {
                m00 = f / Aspect,
                m11 = f,
                m22 = -(FarClip + NearClip) / (FarClip - NearClip),
                m23 = -2f * FarClip * NearClip / (FarClip - NearClip),
                m32 = -1f
            };
            return m;
        }

        private void OnEnable()
        {
            if (!EnabledCameras.Contains(this))
            {
                EnabledCameras.Add(this);
            }
        }

        private void OnDisable()
        {
            EnabledCameras.Remove(this);
        }
    }

    public static class GeometryUtility
    {
        // Order as in the engine: left, right, bottom, top, near, far; normals point inwards.
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            Vector3 Corner(float x, float y, float depth) => camera.ViewportToWorld(x, y, depth);
            // Unity throws unless planes holds exactly six entries; here a longer array keeps its
            // extra entries and a shorter one fails when indexed.
            float n = Camera.NearClip, f = Camera.FarClip;
            Vector3 inside = camera.ViewportToWorld(0.5f, 0.5f, (n + f) * 0.5f);
            planes[0] = Through(Corner(0, 0, n), Corner(0, 1, n), Corner(0, 0, f), inside);
            planes[1] = Through(Corner(1, 0, n), Corner(1, 1, n), Corner(1, 0, f), inside);
            planes[2] = Through(Corner(0, 0, n), Corner(1, 0, n), Corner(0, 0, f), inside);
            planes[3] = Through(Corner(0, 1, n), Corner(1, 1, n), Corner(0, 1, f), inside);
            planes[4] = Through(Corner(0, 0, n), Corner(1, 0, n), Corner(0, 1, n), inside);
            planes[5] = Through(Corner(0, 0, f), Corner(1, 0, f), Corner(0, 1, f), inside);
        }

        // False as soon as the box lies wholly behind one plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                Vector3 e = bounds.extents;
                var farthest = new Vector3(
                    bounds.center.x + (n.x >= 0f ? e.x : -e.x),
                    bounds.center.y + (n.y >= 0f ? e.y : -e.y),
                    bounds.center.z + (n.z >= 0f ? e.z : -e.z));
                if (plane.GetDistanceToPoint(farthest) < 0f)
                {
                    return false;
                }
            }
            return true;
        }

        private static Plane Through(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            var plane = new Plane(Vector3.Cross(b - a, c - a), a);
            return plane.GetDistanceToPoint(inside) >= 0f ? plane : new Plane(-plane.normal, a);
        }
    }

    public static class RectTransformUtility
    {
        // Without a camera (screen-space overlay) world coordinates are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // Tests the screen-space box around the projected corners, which for a rotated
            // rectangle also covers points outside it; Unity maps the point into the rectangle's
            // local space and tests the rectangle itself.
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            foreach (Vector3 corner in corners)
            {
                Vector2 p = WorldToScreenPoint(cam, corner);
                minX = Math.Min(minX, p.x);
                minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x);
                maxY = Math.Max(maxY, p.y);
            }
            return screenPoint.x >= minX && screenPoint.x <= maxX && screenPoint.y >= minY && screenPoint.y <= maxY;
        }
    }
}
