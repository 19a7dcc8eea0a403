// Stand-in for the engine's textures: Texture, Texture2D with a real pixel array and PNG encode/decode, RenderTexture size holder with a temporary pool.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public class Texture : Object
    {
        protected int textureWidth;
        protected int textureHeight;

        public int width => textureWidth;

        public int height => textureHeight;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    // Pixels are stored bottom row first, as the engine addresses them (y = 0 is the bottom).
    public class Texture2D : Texture
    {
        internal Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored, so this stub keeps only one pixel level; the engine allocates a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Texture dimensions must be positive: " + width + "x" + height);
            }
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }

        internal void Resize(int width, int height)
        {
            textureWidth = width;
            textureHeight = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < textureWidth && y >= 0 && y < textureHeight)
            {
                pixels[y * textureWidth + x] = color;
            }
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels needs exactly " + pixels.Length + " colors.");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void LoadRawTextureData(byte[] data)
        {
            int stride = format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
            if (data == null || data.Length < pixels.Length * stride)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * stride;
                switch (format)
                {
                    case TextureFormat.Alpha8:
                        pixels[i] = new Color(1f, 1f, 1f, data[o] / 255f);
                        break;
                    case TextureFormat.RGB24:
                        pixels[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, 1f);
                        break;
                    case TextureFormat.ARGB32:
                        pixels[i] = new Color(data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f, data[o] / 255f);
                        break;
                    default:
                        pixels[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f);
                        break;
                }
            }
        }

        // Nothing is rendered, so there is no screen content: the destination pixels become transparent black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = Math.Min((int)source.width, textureWidth - destX);
            int h = Math.Min((int)source.height, textureHeight - destY);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
                }
            }
        }

        // Uploading to the GPU: pixels already live in memory, so there is nothing to do.
        public void Apply()
        {
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            return PngCodec.Encode(tex.pixels, tex.width, tex.height);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only PNG data decodes in this stub, so JPG bytes make LoadImage return false here,
            // whereas the engine's LoadImage also reads JPG.
            if (!PngCodec.TryDecode(data, out Color[] decoded, out int width, out int height))
            {
                return false;
            }
            tex.Resize(width, height);
            Array.Copy(decoded, tex.pixels, decoded.Length);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> FreeTemporaries = new List<RenderTexture>();
        private readonly int depthBits;

        public RenderTexture(int width, int height, int depth)
        {
            textureWidth = width;
            textureHeight = height;
            depthBits = depth;
        }

        // Reuses a released temporary of the same size and depth when there is one.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            // Released temporaries stay in this pool for the whole run; the engine frees pooled
            // temporaries that have gone unused for a few frames.
            int index = FreeTemporaries.FindIndex(t => t && t.width == width && t.height == height && t.depthBits == depthBuffer);
            if (index < 0)
            {
                return new RenderTexture(width, height, depthBuffer);
            }
            RenderTexture texture = FreeTemporaries[index];
            FreeTemporaries.RemoveAt(index);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp && !FreeTemporaries.Contains(temp))
            {
                FreeTemporaries.Add(temp);
            }
        }

        // Frees the GPU side; there is none here.
        public void Release()
        {
        }
    }
}
