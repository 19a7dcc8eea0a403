// Stand-in for the engine's Mesh: holds vertex data and indices, recalculates bounds and normals for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2
    }

    // Arrays are copied in and out, as the engine does, so callers never share the mesh's storage.
    public sealed class Mesh : Object
    {
        private Vector3[] meshVertices = Array.Empty<Vector3>();
        private Vector3[] meshNormals = Array.Empty<Vector3>();
        private Vector2[] meshUv = Array.Empty<Vector2>();
        private Color[] meshColors = Array.Empty<Color>();
        private int[] meshIndices = Array.Empty<int>();
        private MeshTopology topology = MeshTopology.Triangles;

        public Rendering.IndexFormat indexFormat { get; set; } = Rendering.IndexFormat.UInt16;

        public Bounds bounds { get; private set; }

        public Vector3[] vertices
        {
            get => (Vector3[])meshVertices.Clone();
            set => meshVertices = Copy(value);
        }

        public int vertexCount => meshVertices.Length;

        /// <summary>
        /// Unity rejects, with an error, normals, uv or colour arrays whose length differs from the
        /// vertex count; no length check is made here.
        /// </summary>
        public Vector3[] normals
        {
            get => (Vector3[])meshNormals.Clone();
            set => meshNormals = Copy(value);
        }

        public Vector2[] uv
        {
            get => (Vector2[])meshUv.Clone();
            set => meshUv = Copy(value);
        }

        public Color[] colors
        {
            get => (Color[])meshColors.Clone();
            set => meshColors = Copy(value);
        }

        // Only triangle lists have triangles; quad meshes report none.
        public int[] triangles
        {
            get => topology == MeshTopology.Triangles ? (int[])meshIndices.Clone() : Array.Empty<int>();
            set => SetIndices(value, MeshTopology.Triangles, 0);
        }

        public void SetVertices(Vector3[] inVertices)
        {
            vertices = inVertices;
        }

        /// <summary>
        /// Only channel 0 is stored; Unity keeps uv channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
            {
                meshUv = uvs?.ToArray() ?? Array.Empty<Vector2>();
            }
        }

        public void SetColors(Color[] inColors)
        {
            colors = inColors;
        }

        public void SetTriangles(int[] inTriangles, int submesh)
        {
            SetIndices(inTriangles, MeshTopology.Triangles, submesh);
        }

        /// <summary>
        /// Unity recalculates bounds by default when indices or triangles are set and rejects
        /// indices past the vertex count; here neither happens, so call RecalculateBounds
        /// afterwards.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology meshTopology, int submesh)
        {
            meshIndices = Copy(indices);
            topology = meshTopology;
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = meshVertices[0];
            Vector3 max = meshVertices[0];
            foreach (Vector3 v in meshVertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed per vertex; quads count as two triangles.
        public void RecalculateNormals()
        {
            var sums = new Vector3[meshVertices.Length];
            int corners = topology == MeshTopology.Quads ? 4 : 3;
            for (int i = 0; i + corners <= meshIndices.Length; i += corners)
            {
                AddFace(sums, meshIndices[i], meshIndices[i + 1], meshIndices[i + 2]);
                if (corners == 4)
                {
                    AddFace(sums, meshIndices[i], meshIndices[i + 2], meshIndices[i + 3]);
                }
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            meshNormals = sums;
        }

        private void AddFace(Vector3[] sums, int a, int b, int c)
        {
            if (a >= sums.Length || b >= sums.Length || c >= sums.Length)
            {
                return;
            }
            Vector3 normal = Vector3.Cross(meshVertices[b] - meshVertices[a], meshVertices[c] - meshVertices[a]);
            sums[a] += normal;
            sums[b] += normal;
            sums[c] += normal;
        }

        private static T[] Copy<T>(T[] source)
        {
            return source == null ? Array.Empty<T>() : (T[])source.Clone();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
