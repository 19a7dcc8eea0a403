/*
 * Plays frame animation on a SpriteMesh: each frame change assigns the matching sprite, and
 * SpriteMesh then draws it from its mesh pool. Flip and color pass through to the SpriteMesh, and
 * sorting order is fixed.
 */
using SongsOfConquest.Client.Animation.Internal;
using UnityEngine;

namespace SongsOfConquest.Client.Animation.Internal
{
    [RequireComponent(typeof(SpriteMesh))]
    public class SpriteMeshAnimator : AbstractSpriteAnimator, ISpriteAnimator
    {
        [SerializeField] internal Sprite[] _sprites;

        private SpriteMesh _spriteMesh;

        /// <summary>
        /// Toggles the MeshRenderer that draws the SpriteMesh.
        /// </summary>
        public bool Visible { get => GetComponent<MeshRenderer>().enabled; set => GetComponent<MeshRenderer>().enabled = value; }
        /// <summary>
        /// Always reads 0 and ignores writes.
        /// </summary>
        public int SortingOrder { get => 0; set {} }
        public bool Flip { get => _spriteMesh.FlipX; set => _spriteMesh.FlipX = value; }
        public Color Color { get => _spriteMesh.Color; set => _spriteMesh.Color = value; }
        /// <summary>
        /// Each alpha write goes through the SpriteMesh Color setter, so it renders again with new
        /// vertex colors.
        /// </summary>
        public float Alpha { get => _spriteMesh.Color.a; set => _spriteMesh.Color = new Color(_spriteMesh.Color.r, _spriteMesh.Color.g, _spriteMesh.Color.b, value); }

        protected override void HandleFrameChanged(int index)
        {
            // The index must lie within _sprites, or the lookup throws.
            _spriteMesh.Sprite = _sprites[index];
        }

        void Awake()
        {
            // Cached only here, so the properties that use _spriteMesh throw if they run before
            // Awake.
            _spriteMesh = GetComponent<SpriteMesh>();
        }
    }
}
