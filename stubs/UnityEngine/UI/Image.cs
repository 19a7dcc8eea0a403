// Stand-in for the engine's Image: holds its sprite and fill settings; SetNativeSize sizes the rect to the sprite.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        [SerializeField] private Sprite _sprite;
        [SerializeField] private Type _type;
        [SerializeField] private bool _preserveAspect;
        [SerializeField] private FillMethod _fillMethod = FillMethod.Radial360;
        [SerializeField] private int _fillOrigin;
        [SerializeField] private float _fillAmount = 1f;
        private Sprite _overrideSprite;

        public Sprite sprite
        {
            get { return _sprite; }
            // Setting the sprite here only stores it. Unity's Image also marks itself dirty so
            // that its mesh and material are rebuilt.
            set { _sprite = value; }
        }

        // Reads as the sprite when no override is set.
        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : _sprite; }
            set { _overrideSprite = value; }
        }

        public Type type
        {
            get { return _type; }
            set { _type = value; }
        }

        public bool preserveAspect
        {
            get { return _preserveAspect; }
            set { _preserveAspect = value; }
        }

        public FillMethod fillMethod
        {
            get { return _fillMethod; }
            set { _fillMethod = value; }
        }

        public int fillOrigin
        {
            get { return _fillOrigin; }
            set { _fillOrigin = value; }
        }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }

        // Sprite pixels per canvas unit: the sprite's pixels per unit over the canvas' reference.
        public float pixelsPerUnit
        {
            get
            {
                Sprite activeSprite = overrideSprite;
                float spritePixelsPerUnit = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                Canvas owner = canvas;
                float referencePixelsPerUnit = owner != null ? owner.referencePixelsPerUnit : 100f;
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        public override void SetNativeSize()
        {
            Sprite activeSprite = overrideSprite;
            RectTransform rect = rectTransform;
            if (activeSprite == null || rect == null)
            {
                return;
            }

            float unitsPerPixel = 1f / pixelsPerUnit;
            rect.anchorMax = rect.anchorMin;
            rect.sizeDelta = new Vector2(activeSprite.rect.width * unitsPerPixel, activeSprite.rect.height * unitsPerPixel);
        }
    }
}
