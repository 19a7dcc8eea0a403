// Stand-in for the engine's renderers: Renderer, MeshRenderer, MeshFilter and SpriteRenderer hold their settings; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // Serialized fields, so that Instantiate copies the settings.
    public class Renderer : Component
    {
        [SerializeField] private bool rendererEnabled = true;
        [SerializeField] private Material[] rendererMaterials = Array.Empty<Material>();
        [SerializeField] private ShadowCastingMode rendererShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] private bool rendererReceiveShadows = true;
        [SerializeField] private int rendererSortingOrder;
        private readonly Dictionary<int, float> blockFloats = new Dictionary<int, float>();

        public bool enabled
        {
            get => rendererEnabled;
            set => rendererEnabled = value;
        }

        public Material sharedMaterial
        {
            get => rendererMaterials.Length > 0 ? rendererMaterials[0] : null;
            set
            {
                if (rendererMaterials.Length == 0)
                {
                    rendererMaterials = new Material[1];
                }
                rendererMaterials[0] = value;
            }
        }

        // Reading gives this renderer its own copy of the shared material on first use, as the engine does.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null || shared.instanceOwner == this)
                {
                    return shared;
                }
                sharedMaterial = OwnCopy(shared);
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < rendererMaterials.Length; i++)
                {
                    Material shared = rendererMaterials[i];
                    if (shared != null && shared.instanceOwner != this)
                    {
                        rendererMaterials[i] = OwnCopy(shared);
                    }
                }
                return (Material[])rendererMaterials.Clone();
            }
            set => rendererMaterials = value == null ? Array.Empty<Material>() : (Material[])value.Clone();
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => rendererShadowCastingMode;
            set => rendererShadowCastingMode = value;
        }

        public bool receiveShadows
        {
            get => rendererReceiveShadows;
            set => rendererReceiveShadows = value;
        }

        public int sortingOrder
        {
            get => rendererSortingOrder;
            set => rendererSortingOrder = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.floats.Clear();
            foreach (KeyValuePair<int, float> pair in blockFloats)
            {
                properties.floats[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Only the block's float values are copied and kept in this stub; the engine's renderer
        /// keeps the whole block, including colors, vectors, textures and matrices.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            blockFloats.Clear();
            foreach (KeyValuePair<int, float> pair in properties.floats)
            {
                blockFloats[pair.Key] = pair.Value;
            }
        }

        private Material OwnCopy(Material shared)
        {
            return new Material(shared) { name = shared.name + " (Instance)", instanceOwner = this };
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh filterMesh;

        /// <summary>
        /// Reading returns the assigned mesh itself in this stub; the engine's MeshFilter.mesh
        /// hands the filter its own copy of a shared mesh on first read.
        /// </summary>
        public Mesh mesh
        {
            get => filterMesh;
            set => filterMesh = value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite rendererSprite;
        [SerializeField] private Color rendererColor = Color.white;
        [SerializeField] private bool rendererFlipX;

        public Sprite sprite
        {
            get => rendererSprite;
            set => rendererSprite = value;
        }

        public Color color
        {
            get => rendererColor;
            set => rendererColor = value;
        }

        public bool flipX
        {
            get => rendererFlipX;
            set => rendererFlipX = value;
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only Off and On exist here; the engine's enum also has TwoSided and ShadowsOnly.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
