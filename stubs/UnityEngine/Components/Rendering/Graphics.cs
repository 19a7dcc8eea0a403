// Stand-in for the engine's Graphics: copies pixels between Texture2Ds; blits produce nothing visible; mesh draws are kept for the frame, so the player can show what was drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        // Render textures keep no pixels here, so a blit has nothing to write.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        // The meshes drawn in the last frame that ran (each with its material and placement); the engine loop empties it as a frame begins.
        public static readonly List<(Mesh Mesh, Matrix4x4 Matrix, Material Material)> Drawn = new List<(Mesh, Matrix4x4, Material)>();

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
            Drawn.Add((mesh, matrix, material));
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
