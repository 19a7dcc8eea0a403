/*
 * Exposes an engine Image's sprite, tint, material, aspect and fill settings, plus the pivot of
 * this object's RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A user interface element showing an engine Image.
    public class UIImage : UITransform, IUIImage
    {
        [SerializeField] private Image _image;

        public Sprite Sprite
        {
            get => _image.sprite;
            set => _image.sprite = value;
        }

        public Color SpriteColor
        {
            get => _image.color;
            set => _image.color = value;
        }

        public Material Material
        {
            get => _image.material;
            set => _image.material = value;
        }

        public bool PreserveAspect
        {
            get => _image.preserveAspect;
            set => _image.preserveAspect = value;
        }

        public float FillAmount
        {
            get => _image.fillAmount;
            // The Image keeps fillAmount within 0 to 1.
            set => _image.fillAmount = value;
        }

        public Vector2 Pivot
        {
            // Casts the transform, so this object must carry a RectTransform.
            get => ((RectTransform)transform).pivot;
            set => ((RectTransform)transform).pivot = value;
        }

        public Image GetImage()
        {
            // Direct access for settings not wrapped here.
            return _image;
        }

        public void SetNativeSize()
        {
            // Resizes the element to the current sprite's pixel size.
            _image.SetNativeSize();
        }
    }
}
