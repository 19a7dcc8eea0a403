// Stand-in for the engine's Canvas, CanvasGroup and CanvasRenderer: full-screen canvases that announce each frame's canvas update, and groups holding their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        private static readonly List<Canvas> EnabledCanvases = new List<Canvas>();

        [SerializeField] private float canvasScaleFactor = 1f;
        [SerializeField] private float canvasReferencePixelsPerUnit = 100f;

        // Raised once per frame, during LateUpdate, while any canvas is active.
        public static event WillRenderCanvases willRenderCanvases;

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        public float scaleFactor
        {
            get => canvasScaleFactor;
            set => canvasScaleFactor = value;
        }

        public float referencePixelsPerUnit
        {
            get => canvasReferencePixelsPerUnit;
            set => canvasReferencePixelsPerUnit = value;
        }

        // The earliest enabled canvas speaks for all of them.
        private void LateUpdate()
        {
            EnabledCanvases.RemoveAll(canvas => !canvas || !canvas.isActiveAndEnabled);
            if (EnabledCanvases.Count > 0 && EnabledCanvases[0] == this)
            {
                willRenderCanvases?.Invoke();
            }
        }

        private void OnEnable()
        {
            EnabledCanvases.Add(this);
        }

        private void OnDisable()
        {
            EnabledCanvases.Remove(this);
        }
    }

    // A canvas group sits on a UI object, so its placeholder gets a RectTransform.
    [RequireComponent(typeof(RectTransform))]
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float groupAlpha = 1f;
        [SerializeField] private bool groupInteractable = true;
        [SerializeField] private bool groupBlocksRaycasts = true;
        [SerializeField] private bool groupIgnoreParentGroups;

        public float alpha
        {
            get => groupAlpha;
            set => groupAlpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => groupInteractable;
            set => groupInteractable = value;
        }

        public bool blocksRaycasts
        {
            get => groupBlocksRaycasts;
            set => groupBlocksRaycasts = value;
        }

        public bool ignoreParentGroups
        {
            get => groupIgnoreParentGroups;
            set => groupIgnoreParentGroups = value;
        }
    }

    public sealed class CanvasRenderer : Component
    {
        [SerializeField] private float rendererAlpha = 1f;

        public void SetAlpha(float alpha)
        {
            rendererAlpha = alpha;
        }
    }
}
