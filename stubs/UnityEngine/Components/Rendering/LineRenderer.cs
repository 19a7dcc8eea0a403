// Stand-in for the engine's LineRenderer: holds its point list and drawing settings; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1
    }

    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] linePositions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] private Gradient lineColorGradient = new Gradient();
        [SerializeField] private float lineStartWidth = 1f;
        [SerializeField] private float lineEndWidth = 1f;
        [SerializeField] private LineTextureMode lineTextureMode = LineTextureMode.Stretch;
        [SerializeField] private bool lineUseWorldSpace = true;
        [SerializeField] private int lineNumCapVertices;
        [SerializeField] private LineAlignment lineAlignment = LineAlignment.View;

        public int positionCount
        {
            get => linePositions.Length;
            set
            {
                var resized = new Vector3[Math.Max(0, value)];
                Array.Copy(linePositions, resized, Math.Min(linePositions.Length, resized.Length));
                linePositions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= linePositions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds: " + index);
                return;
            }
            linePositions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return linePositions[index];
        }

        // Sets as many points as fit in positionCount, as the engine does.
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, linePositions, Math.Min(positions.Length, linePositions.Length));
        }

        /// <summary>
        /// The stub keeps the Gradient object it is given, so later edits to that object show
        /// through the getter; the engine copies the gradient on set and returns a new copy on get,
        /// so a change there only takes effect once the gradient is assigned again.
        /// </summary>
        public Gradient colorGradient
        {
            get => lineColorGradient;
            set => lineColorGradient = value;
        }

        public float startWidth
        {
            get => lineStartWidth;
            set => lineStartWidth = value;
        }

        public float endWidth
        {
            get => lineEndWidth;
            set => lineEndWidth = value;
        }

        public LineTextureMode textureMode
        {
            get => lineTextureMode;
            set => lineTextureMode = value;
        }

        public bool useWorldSpace
        {
            get => lineUseWorldSpace;
            set => lineUseWorldSpace = value;
        }

        public int numCapVertices
        {
            get => lineNumCapVertices;
            set => lineNumCapVertices = value;
        }

        public LineAlignment alignment
        {
            get => lineAlignment;
            set => lineAlignment = value;
        }
    }
}
