// Stand-in for the engine's canvas helpers (scaler, raycaster, masks): they hold their settings, nothing is rendered or hit.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The settings are only stored; unlike Unity, this stub never changes the canvas scale factor
    /// from them.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        [SerializeField] private ScaleMode _uiScaleMode;
        [SerializeField] private Vector2 _referenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float _matchWidthOrHeight;

        public ScaleMode uiScaleMode
        {
            get { return _uiScaleMode; }
            set { _uiScaleMode = value; }
        }

        public Vector2 referenceResolution
        {
            get { return _referenceResolution; }
            set { _referenceResolution = value; }
        }

        public float matchWidthOrHeight
        {
            get { return _matchWidthOrHeight; }
            set { _matchWidthOrHeight = value; }
        }
    }

    // Nothing is drawn, so UI raycasts never hit (see EventSystem.RaycastAll).
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool _showMaskGraphic = true;

        public bool showMaskGraphic
        {
            get { return _showMaskGraphic; }
            set { _showMaskGraphic = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }
}
