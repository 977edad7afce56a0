// Stand-in for the Unity engine (UnityEngine): ImageConversion, Texture2D.EncodeToPNG and LoadImage.
// Writes real PNG files (8-bit RGB or RGBA, zlib-compressed) and reads 8-bit RGB/RGBA non-interlaced PNGs,
// with all five row filters.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + tex.width * channels];  // filter byte 0: none
                for (int y = tex.height - 1; y >= 0; y--)  // PNG rows run top to bottom
                {
                    for (int x = 0; x < tex.width; x++)
                    {
                        Color c = tex.pixels[y * tex.width + x];
                        int i = 1 + x * channels;
                        row[i] = ToByte(c.r);
                        row[i + 1] = ToByte(c.g);
                        row[i + 2] = ToByte(c.b);
                        if (alpha)
                            row[i + 3] = ToByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            byte[] header = new byte[13];
            WriteInt(header, 0, tex.width);
            WriteInt(header, 4, tex.height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);

            MemoryStream png = new MemoryStream();
            png.Write(signature, 0, signature.Length);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Resizes the texture to the image; false (texture unchanged) when the data is no PNG it reads.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(signature))
                return false;
            int width = 0, height = 0, channels = 0;
            MemoryStream idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int length = ReadInt(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (type == "IHDR")
                {
                    width = ReadInt(data, body);
                    height = ReadInt(data, body + 4);
                    byte colorType = data[body + 9];
                    if (data[body + 8] != 8 || data[body + 12] != 0 || (colorType != 2 && colorType != 6))
                        return false;
                    channels = colorType == 6 ? 4 : 3;
                }
                else if (type == "IDAT")
                    idat.Write(data, body, length);
                else if (type == "IEND")
                    break;
                pos = body + length + 4;
            }
            if (channels == 0)
                return false;

            int stride = width * channels;
            byte[] raw = new byte[height * (stride + 1)];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                z.ReadExactly(raw, 0, raw.Length);

            byte[] prev = new byte[stride], cur = new byte[stride];
            Color[] loaded = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int i = x * channels;
                    loaded[y * width + x] = new Color(cur[i] / 255f, cur[i + 1] / 255f, cur[i + 2] / 255f, channels == 4 ? cur[i + 3] / 255f : 1f);
                }
                byte[] swap = prev;
                prev = cur;
                cur = swap;
            }
            tex.Load(width, height, loaded);
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static byte ToByte(float v)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
        }

        static int ReadInt(byte[] data, int pos)
        {
            return (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
        }

        static void WriteInt(byte[] data, int pos, int value)
        {
            data[pos] = (byte)(value >> 24);
            data[pos + 1] = (byte)(value >> 16);
            data[pos + 2] = (byte)(value >> 8);
            data[pos + 3] = (byte)value;
        }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] chunk = new byte[12 + body.Length];
            WriteInt(chunk, 0, body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(body, 0, chunk, 8, body.Length);
            WriteInt(chunk, 8 + body.Length, (int)Crc(chunk, 4, 4 + body.Length));
            s.Write(chunk, 0, chunk.Length);
        }

        static uint Crc(byte[] data, int start, int count)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++)
                crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
