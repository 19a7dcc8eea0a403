// Stand-in for the engine's Graphic: a UI element's colour and material, held as values (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;

        [SerializeField] private Color _color = Color.white;
        [SerializeField] private Material _material;
        [SerializeField] private bool _raycastTarget = true;
        private RectTransform _rectTransform;

        // Tint put on top of color by cross fades (the engine keeps it on the canvas renderer),
        // so a selectable's colour transitions never overwrite color itself. White until set.
        private Color _crossFadeColor;
        private bool _hasCrossFadeColor;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return _raycastTarget; }
            set { _raycastTarget = value; }
        }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (_defaultGraphicMaterial == null)
                {
                    _defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }

                return _defaultGraphicMaterial;
            }
        }

        public virtual Material material
        {
            get { return _material != null ? _material : defaultGraphicMaterial; }
            set { _material = value; }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (ReferenceEquals(_rectTransform, null))
                {
                    _rectTransform = transform as RectTransform;
                }

                return _rectTransform;
            }
        }

        public Canvas canvas => GetComponentInParent<Canvas>();

        internal Color crossFadeColor => _hasCrossFadeColor ? _crossFadeColor : Color.white;

        // Fades finish at once here: there is no renderer to animate.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            Color result = crossFadeColor;
            if (useRGB)
            {
                result.r = targetColor.r;
                result.g = targetColor.g;
                result.b = targetColor.b;
            }

            if (useAlpha)
            {
                result.a = targetColor.a;
            }

            _crossFadeColor = result;
            _hasCrossFadeColor = true;
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        // Nothing is rebuilt: the held values are always current.
        public virtual void SetAllDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool _maskable = true;

        public bool maskable
        {
            get { return _maskable; }
            set { _maskable = value; }
        }
    }
}
