/*
 * Shows animation frames on a sibling SpriteRenderer: each frame change swaps the renderer's
 * sprite for the matching entry of _sprites, and the visibility, sorting, flip and color
 * properties pass straight through to that renderer.
 */
using SongsOfConquest.Client.Animation.Internal;
using UnityEngine;

namespace SongsOfConquest.Client.Animation.Internal
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteAnimator : AbstractSpriteAnimator, ISpriteAnimator
    {
        [SerializeField] internal Sprite[] _sprites;

        private SpriteRenderer _spriteRenderer;

        public bool Visible { get => _spriteRenderer.enabled; set => _spriteRenderer.enabled = value; }
        public int SortingOrder { get => _spriteRenderer.sortingOrder; set => _spriteRenderer.sortingOrder = value; }
        public bool Flip { get => _spriteRenderer.flipX; set => _spriteRenderer.flipX = value; }
        public Color Color { get => _spriteRenderer.color; set => _spriteRenderer.color = value; }
        public float Alpha { get => _spriteRenderer.color.a; set => _spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, value); }

        /// <summary>
        /// The index goes straight into _sprites, so it must lie within the array or the lookup
        /// throws.
        /// </summary>
        protected override void HandleFrameChanged(int index)
        {
            _spriteRenderer.sprite = _sprites[index];
        }

        void Awake()
        {
            // The renderer is cached only here, and every property above reads it, so using them
            // before Awake has run throws.
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }
}
