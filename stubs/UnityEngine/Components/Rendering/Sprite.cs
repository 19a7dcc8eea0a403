// Stand-in for the engine's Sprite: a rectangle of a texture with a pivot, exposed as a two-triangle quad mesh.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Vector2[] spriteVertices;
        private Vector2[] spriteUv;
        private ushort[] spriteTriangles;

        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public float pixelsPerUnit { get; private set; }

        // In pixels from the bottom-left corner of the sprite rectangle.
        public Vector2 pivot { get; private set; }

        public Bounds bounds { get; private set; }

        public Vector2[] vertices => (Vector2[])spriteVertices.Clone();

        public Vector2[] uv => (Vector2[])spriteUv.Clone();

        public ushort[] triangles => (ushort[])spriteTriangles.Clone();

        // The pivot is given normalized (0..1) over the rectangle, as in the engine.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var sprite = new Sprite
            {
                texture = texture,
                rect = rect,
                pixelsPerUnit = pixelsPerUnit,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
            float left = -sprite.pivot.x / pixelsPerUnit;
            float bottom = -sprite.pivot.y / pixelsPerUnit;
            float right = left + rect.width / pixelsPerUnit;
            float top = bottom + rect.height / pixelsPerUnit;
            // Always a four-vertex quad over the whole rectangle; the engine's Create builds a
            // tight outline mesh by default, so its vertices and triangles can differ.
            sprite.spriteVertices = new[]
            {
                new Vector2(left, top), new Vector2(right, top), new Vector2(left, bottom), new Vector2(right, bottom)
            };
            float u0 = texture != null ? rect.xMin / texture.width : 0f;
            float u1 = texture != null ? rect.xMax / texture.width : 1f;
            float v0 = texture != null ? rect.yMin / texture.height : 0f;
            float v1 = texture != null ? rect.yMax / texture.height : 1f;
            sprite.spriteUv = new[] { new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u0, v0), new Vector2(u1, v0) };
            sprite.spriteTriangles = new ushort[] { 0, 1, 2, 2, 1, 3 };
            sprite.bounds = new Bounds(new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, 0f), new Vector3(right - left, top - bottom, 0.2f));
            return sprite;
        }
    }
}
