/*
 * Draws a sprite as mesh geometry through a MeshRenderer and MeshFilter, so it takes the mesh
 * renderer's shadow settings. Setting Sprite, Color or FlipX calls Render, which returns the
 * current mesh to a static pool shared by every SpriteMesh, takes one already built for the new
 * sprite or makes one, and fills in vertices, triangles and colors as needed. Setting Material
 * goes through UpdateMaterial, which gives this object its own copy of the material before the
 * sprite's texture is put on it. ConvertSpriteMesh swaps the whole setup, animator included, for a
 * SpriteRenderer and a SpriteAnimator.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Animation.Internal;
using UnityEngine;
using UnityEngine.Rendering;

namespace SongsOfConquest.Client.Animation.Internal
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    [ExecuteInEditMode()]
    public class SpriteMesh : MonoBehaviour, ISpriteMesh
    {
        /// <summary>
        /// Pairs a pooled mesh with the flip state its geometry was built for, so a reused mesh can
        /// be told apart from one that needs mirroring.
        /// </summary>
        private class MeshPoolObject
        {
            public Mesh Mesh;
            public bool FlipX;
        }

        /// <summary>
        /// Static, so meshes are shared by every SpriteMesh instance. Queues are keyed by sprite,
        /// so a mesh taken from a queue already has that sprite's geometry and may differ only in
        /// flip. A mesh in use stays out of its queue until its holder changes sprite, color or
        /// flip.
        /// </summary>
        private static Dictionary<Sprite, Queue<MeshPoolObject>> _meshPool = new Dictionary<Sprite, Queue<MeshPoolObject>>();

        [SerializeField] private Sprite _sprite;
        [SerializeField] private Material _material;
        [SerializeField] private bool _flipX;
        [SerializeField] private Color _color = Color.white;

        [SerializeField] private ShadowCastingMode _shadowCastingMode;
        [SerializeField] private bool _receiveShadows;

        private MeshRenderer _renderer;
        private MeshFilter _filter;

        /// <summary>
        /// A snapshot of what Render last drew; Render compares against it to skip rebuilding, and
        /// uses _previousSprite to find the queue the current mesh came from.
        /// </summary>
        private Sprite _previousSprite;
        private Color _previousColor;
        private bool _previousFlipX;

        private MeshPoolObject _currentPoolObject;

        void SetShadows()
        {
            Renderer.shadowCastingMode = _shadowCastingMode;
            Renderer.receiveShadows = _receiveShadows;
        }

        public Sprite Sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                Render();
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                Render();
            }
        }

        public Material Material
        {
            get => _material;
            set
            {
                _material = value;
                UpdateMaterial();
            }
        }

        public bool Visible
        {
            get => Renderer.enabled;
            set => Renderer.enabled = value;
        }

        public bool FlipX
        {
            get => _flipX;
            set
            {
                _flipX = value;
                Render();
            }
        }

        public ShadowCastingMode ShadowCastingMode
        {
            get => _shadowCastingMode;
            set
            {
                _shadowCastingMode = value;
                SetShadows();
            }
        }

        public bool ReceiveShadows
        {
            get => _receiveShadows;
            set
            {
                _receiveShadows = value;
                SetShadows();
            }
        }

        /// <summary>
        /// Fetched on first use rather than in Awake, because the property setters can run before
        /// Awake; Unity's null check is also true for a destroyed component, so it is fetched
        /// again.
        /// </summary>
        private MeshFilter Filter
        {
            get
            {
                if (_filter == null)
                {
                    _filter = GetComponent<MeshFilter>();
                }

                return _filter;
            }
        }

        private MeshRenderer Renderer
        {
            get
            {
                if (_renderer == null)
                {
                    _renderer = GetComponent<MeshRenderer>();
                }

                return _renderer;
            }
        }

        /// <summary>
        /// With ExecuteInEditMode this also runs in the editor, so the mesh is built in edit mode
        /// as well.
        /// </summary>
        void Awake()
        {
            UpdateMaterial();
            Render();
        }

        void UpdateMaterial()
        {
            if (_material != null)
            {
                // Instantiate makes a copy, so assigning the sprite texture changes only this
                // object's material and not the shared asset; each call makes a new copy.
                Renderer.sharedMaterial = Instantiate(_material);
                if (_sprite != null)
                {
                    // Set here as well as in Render because Render returns early when sprite,
                    // color and flip are unchanged, which is the usual case when only the material
                    // changes.
                    Renderer.sharedMaterial.mainTexture = _sprite.texture;
                }
            }
            else
            {
                Renderer.sharedMaterial = null;
            }

            Render();
        }

        void Render()
        {
            // Rebuilds only when the sprite, color or flip differs from the last one drawn. With no
            // sprite or no material, nothing is drawn and the current mesh is kept.
            if (_sprite == null || Renderer.sharedMaterial == null || (_sprite == _previousSprite && _color == _previousColor && _flipX == _previousFlipX))
            {
                return;
            }

            //Display return from abyss
            if (_currentPoolObject != null)
            {
                // The queue exists, because the call that took this mesh either found or created
                // the queue for what is now _previousSprite.
                _meshPool[_previousSprite].Enqueue(_currentPoolObject);
                _currentPoolObject = null;
            }

            Queue<MeshPoolObject> meshes = null;

            //Fish out some mesh from the abyss
            if (_meshPool.ContainsKey(_sprite))
            {
                meshes = _meshPool[_sprite];
            }
            else
            {
                meshes = new Queue<MeshPoolObject>();
                _meshPool.Add(_sprite, meshes);
            }

            //Steal back mesh if available
            if (meshes.Count > 0)
            {
                _currentPoolObject = meshes.Dequeue();
            }
            //Grab a brand new mesh if dont have one for that sprite, nahahaa
            else
            {
                _currentPoolObject = new MeshPoolObject();
                _currentPoolObject.Mesh = new Mesh();
            }

            // The texture is set on every take, because the sprite may sit on another texture.
            Renderer.sharedMaterial.mainTexture = _sprite.texture;

            // A new mesh, or a pooled one built with the other flip state, is (re)built.
            if (_currentPoolObject.Mesh.vertexCount == 0 || _currentPoolObject.FlipX != _flipX)
            {
                // Mirroring negates x, so a vertex at (0.5, 1) becomes (-0.5, 1, 0); z is always
                // 0.
                _currentPoolObject.Mesh.vertices = _sprite.vertices.Select(x => new Vector3(_flipX ? -x.x : x.x, x.y, 0)).ToArray();

                // Mirroring reverses each triangle's winding, so the flipped branch reverses the
                // whole index list, which reverses every triangle's vertex order: [0,1,2, 2,3,0]
                // becomes [0,3,2, 2,1,0], and faces keep pointing the same way. Vertices are
                // assigned before triangles because Unity checks triangle indices against the
                // vertex count.
                if(!_flipX)
                { _currentPoolObject.Mesh.triangles = _sprite.triangles.Select(x => (int)x).ToArray(); }
                else
                { _currentPoolObject.Mesh.triangles = _sprite.triangles.Select(x => (int)x).Reverse().ToArray(); }

                _currentPoolObject.Mesh.uv = _sprite.uv;
                _currentPoolObject.Mesh.RecalculateBounds();
                _currentPoolObject.Mesh.RecalculateNormals();
                _currentPoolObject.FlipX = _flipX;
            }

            // Colors are set on every render because they are not part of the pooled geometry; the
            // array needs one entry per vertex, so a 4-vertex quad gets 4 copies of _color.
            _currentPoolObject.Mesh.colors = Enumerable.Repeat(_color, _currentPoolObject.Mesh.vertices.Length).ToArray();

            Filter.mesh = _currentPoolObject.Mesh;

            _previousSprite = _sprite;
            _previousColor = _color;
            _previousFlipX = _flipX;
        }

        /// <summary>
        /// Replaces a SpriteMesh setup on the given object with a SpriteRenderer that keeps its
        /// material, sprite, flip and color, and moves any SpriteMeshAnimator's clips and sprites
        /// to a new SpriteAnimator; with null it does nothing.
        /// </summary>
        void ConvertSpriteMesh(SpriteMesh spriteMesh)
        {
            if (spriteMesh != null)
            {
                SpriteMeshAnimator spriteMeshAnimator = spriteMesh.GetComponent<SpriteMeshAnimator>();
                Sprite[] sprites = null;
                Clip[] clips = null;
                if (spriteMeshAnimator != null)
                {
                    clips = spriteMeshAnimator._clips;
                    sprites = spriteMeshAnimator._sprites;
                }

                GameObject gameObject = spriteMesh.gameObject;

                MeshFilter meshFilter = spriteMesh.gameObject.GetComponent<MeshFilter>();
                MeshRenderer meshRenderer = spriteMesh.gameObject.GetComponent<MeshRenderer>();

                // These values are read before the components are destroyed below.
                Material material = spriteMesh.Material;
                Sprite sprite = spriteMesh.Sprite;
                bool flipX = spriteMesh.FlipX;
                Color color = spriteMesh.Color;

                if (spriteMeshAnimator != null)
                {
                    // The removal order follows the RequireComponent chain: the animator requires
                    // SpriteMesh, which requires MeshRenderer and MeshFilter, and Unity won't
                    // remove a component that another still requires.
                    DestroyImmediate(spriteMeshAnimator);
                }

                DestroyImmediate(spriteMesh);
                DestroyImmediate(meshRenderer);
                DestroyImmediate(meshFilter);

                SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
                spriteRenderer.material = material;
                spriteRenderer.sprite = sprite;
                spriteRenderer.flipX = flipX;
                spriteRenderer.color = color;

                // sprites stays null when there was no SpriteMeshAnimator, so in that case no
                // SpriteAnimator is added.
                if (sprites != null)
                {
                    SpriteAnimator spriteAnimator = gameObject.AddComponent<SpriteAnimator>();
                    spriteAnimator._clips = clips;
                    spriteAnimator._sprites = sprites;
                }

                // The shadow settings come from this instance's properties, not from spriteMesh.
                spriteRenderer.shadowCastingMode = ShadowCastingMode;
                spriteRenderer.receiveShadows = ReceiveShadows;
            }
        }
    }
}
