/*
 * Builds a flat, upward-facing quad GameObject with the given material, layer and size, raised by
 * the offset along Y. The constructor only stores its arguments. Initialize creates the object and
 * the mesh from CreateQuad, and Dispose destroys that object.
 */
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Effects
{
    public class GroundQuad : IInitializable, IDisposable
    {
        private readonly Material _material;
        private readonly Vector2 _size;
        private readonly float _offset;
        private readonly int _layer;
        private readonly bool _showInHierarchy;

        /// <summary>
        /// Stays null until Initialize runs, so calling Dispose before Initialize does nothing.
        /// </summary>
        private GameObject _container;
        
        [Inject]
        public GroundQuad(Material material, Vector2 size, float offset, int layer, bool showInHierarchy  = true)
        {
            _material = material;
            _size = size;
            _offset = offset;
            _layer = layer;
            _showInHierarchy = showInHierarchy;
        }

        public void Initialize()
        {
            // With showInHierarchy false, the object still exists and renders but is hidden from
            // the Hierarchy window.
            _container = new GameObject("GroundQuad")
            {
                layer = _layer,
                hideFlags = _showInHierarchy ? HideFlags.None : HideFlags.HideInHierarchy,
            };
            // The container has no parent, so the offset is a world height.
            _container.transform.position = Vector3.up * _offset;

            var renderer = _container.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = _material;

            var meshFilter = _container.AddComponent<MeshFilter>();
            // Starting the quad at corner (-0.5, 0, -0.5) centres it on the container only for a
            // 1×1 size. With size (2, 3) it spans x from -0.5 to 1.5 and z from -0.5 to 2.5.
            meshFilter.mesh = CreateQuad(Vector3.zero - new Vector3(0.5f, 0, 0.5f), _size);
        }

        public void Dispose()
        {
            // Unity's overloaded null test also treats an object already destroyed elsewhere as
            // null, so that case is skipped too.
            if (_container != null) UnityEngine.Object.Destroy(_container);
        }

        /// <summary>
        /// Creates a quad procedurally.
        /// </summary>
        private static Mesh CreateQuad(Vector3 position, Vector2 size)
        {
            // The four corners lie in the XZ plane at y 0. Seen from above, both triangles wind
            // clockwise, which Unity renders as front-facing, in line with the upward normals. The
            // UVs run from (0,0) to (1,1), so the texture stretches once over the quad whatever
            // its size.
            var mesh = new Mesh
            {
                vertices = new[]
                {
                    position + new Vector3(0, 0, 0),
                    position + new Vector3(size.x, 0, 0),
                    position + new Vector3(0, 0, size.y),
                    position + new Vector3(size.x, 0, size.y),
                },
                
                triangles = new[]
                {
                    0, 2, 1,
                    2, 3, 1,
                },
                
                normals = new[]
                {
                    Vector3.up,
                    Vector3.up,
                    Vector3.up,
                    Vector3.up,
                },
                
                uv = new[]
                {
                    new Vector2(0, 0),
                    new Vector2(1, 0),
                    new Vector2(0, 1),
                    new Vector2(1, 1),
                },
            };
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
