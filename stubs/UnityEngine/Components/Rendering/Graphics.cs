// Stand-in for the engine's Graphics: copies pixels between Texture2Ds; blits and mesh draws produce nothing visible.
namespace UnityEngine
{
    public static class Graphics
    {
        // Render textures keep no pixels here, so a blit has nothing to write.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }

        // Copies a region of mip 0; only Texture2D holds pixels here.
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (!(src is Texture2D from) || !(dst is Texture2D to))
            {
                return;
            }
            for (int y = 0; y < srcHeight; y++)
            {
                for (int x = 0; x < srcWidth; x++)
                {
                    int sx = srcX + x, sy = srcY + y;
                    if (sx >= 0 && sx < from.width && sy >= 0 && sy < from.height)
                    {
                        to.SetPixel(dstX + x, dstY + y, from.pixels[sy * from.width + sx]);
                    }
                }
            }
        }
    }
}
