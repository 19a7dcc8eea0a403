// Stand-in for the engine's Ray and Plane: a half-line and an infinite plane, with ray/plane intersection.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get => _origin; set => _origin = value; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }

        public override string ToString() => "Origin: " + _origin + ", Dir: " + _direction;
    }

    // Points p on the plane satisfy Dot(normal, p) + distance == 0.
    public struct Plane
    {
        private Vector3 _normal;
        private float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        public Vector3 normal { get => _normal; set => _normal = value; }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(_normal, point) + _distance;

        // Gives the distance along the ray to the plane; false when parallel or when the plane is behind.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, _normal);
            float toPlane = -Vector3.Dot(ray.origin, _normal) - _distance;
            if (Math.Abs(along) < Mathf.Epsilon)
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }
}
