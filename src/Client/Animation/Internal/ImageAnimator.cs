/*
 * Shows a sprite animation on a UI Image. When the base animator reports a frame change, the
 * Image's sprite becomes the matching entry of _sprites. Visible, Color and Alpha forward to the
 * Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Animation.Internal
{
    [RequireComponent(typeof(Image))]
    public class ImageAnimator : AbstractSpriteAnimator, IImageAnimator
    {
        [SerializeField] private Sprite[] _sprites;
        
        private Image _image;

        public bool Visible { get { return _image.enabled; } set { _image.enabled = value; } }
        public Color Color { get { return _image.color; } set { _image.color = value; } }
        /// <summary>
        /// Color is a struct, so the whole colour is rebuilt with the new alpha and the same RGB.
        /// </summary>
        public float Alpha { get { return _image.color.a; } set { _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, value); } }

        protected override void HandleFrameChanged(int index)
        {
            // The index must fall inside _sprites, or this throws.
            _image.sprite = _sprites[index];
        }

        private void Awake()
        {
            // Cached once here, so every member above depends on Awake having run.
            _image = GetComponent<Image>();
        }
    }
}
