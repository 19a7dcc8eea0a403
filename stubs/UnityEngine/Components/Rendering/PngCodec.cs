// Stand-in for the engine's image codec: writes 8-bit RGBA PNG files and reads 8-bit non-interlaced PNG files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class PngCodec
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly uint[] CrcTable = BuildCrcTable();

        // Texture rows run bottom-up, PNG rows top-down.
        public static byte[] Encode(Color[] pixels, int width, int height)
        {
            var raw = new byte[(width * 4 + 1) * height];
            int o = 0;
            for (int row = 0; row < height; row++)
            {
                raw[o++] = 0;
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw[o++] = ToByte(c.r);
                    raw[o++] = ToByte(c.g);
                    raw[o++] = ToByte(c.b);
                    raw[o++] = ToByte(c.a);
                }
            }

            var output = new MemoryStream();
            output.Write(Signature, 0, Signature.Length);
            var header = new byte[13];
            WriteUInt(header, 0, (uint)width);
            WriteUInt(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(output, "IHDR", header);
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }
            WriteChunk(output, "IDAT", compressed.ToArray());
            WriteChunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        public static bool TryDecode(byte[] data, out Color[] pixels, out int width, out int height)
        {
            pixels = null;
            width = height = 0;
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature))
            {
                return false;
            }
            int bitDepth = 0, colorType = 0, interlace = 0;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadUInt(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (length < 0 || body + length > data.Length)
                {
                    return false;
                }
                if (type == "IHDR")
                {
                    width = (int)ReadUInt(data, body);
                    height = (int)ReadUInt(data, body + 4);
                    bitDepth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, body, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = body + length + 4;
            }

            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            // Only 8-bit, non-interlaced greyscale, RGB, grey-alpha and RGBA images get past this
            // check; palette, 16-bit and interlaced PNGs return false here, while the engine's
            // image loader reads those files too.
            if (width <= 0 || height <= 0 || bitDepth != 8 || channels == 0 || interlace != 0)
            {
                return false;
            }

            byte[] raw;
            try
            {
                idat.Position = 0;
                using var zlib = new ZLibStream(idat, CompressionMode.Decompress);
                var inflated = new MemoryStream();
                zlib.CopyTo(inflated);
                raw = inflated.ToArray();
            }
            catch (InvalidDataException)
            {
                return false;
            }

            int stride = width * channels;
            if (raw.Length < (stride + 1) * height)
            {
                return false;
            }
            var current = new byte[stride];
            var previous = new byte[stride];
            pixels = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int start = row * (stride + 1);
                byte filter = raw[start];
                for (int i = 0; i < stride; i++)
                {
                    int left = i >= channels ? current[i - channels] : 0;
                    int up = previous[i];
                    int upLeft = i >= channels ? previous[i - channels] : 0;
                    int predictor = filter switch
                    {
                        1 => left,
                        2 => up,
                        3 => (left + up) / 2,
                        4 => Paeth(left, up, upLeft),
                        _ => 0
                    };
                    current[i] = (byte)(raw[start + 1 + i] + predictor);
                }
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int p = x * channels;
                    float r, g, b, a = 1f;
                    if (channels <= 2)
                    {
                        r = g = b = current[p] / 255f;
                        if (channels == 2)
                        {
                            a = current[p + 1] / 255f;
                        }
                    }
                    else
                    {
                        r = current[p] / 255f;
                        g = current[p + 1] / 255f;
                        b = current[p + 2] / 255f;
                        if (channels == 4)
                        {
                            a = current[p + 3] / 255f;
                        }
                    }
                    pixels[y * width + x] = new Color(r, g, b, a);
                }
                (previous, current) = (current, previous);
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }

        private static void WriteChunk(Stream output, string type, byte[] body)
        {
            var bytes = new List<byte>(body.Length + 12);
            var length = new byte[4];
            WriteUInt(length, 0, (uint)body.Length);
            bytes.AddRange(length);
            bytes.AddRange(Encoding.ASCII.GetBytes(type));
            bytes.AddRange(body);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < bytes.Count; i++)
            {
                crc = CrcTable[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
            }
            var crcBytes = new byte[4];
            WriteUInt(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            bytes.AddRange(crcBytes);
            output.Write(bytes.ToArray(), 0, bytes.Count);
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static void WriteUInt(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadUInt(byte[] buffer, int offset)
        {
            return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
