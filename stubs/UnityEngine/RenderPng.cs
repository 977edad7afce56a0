// Stand-in for the Unity engine (UnityEngine): ImageConversion, Texture2D.EncodeToPNG and LoadImage.
// The PNG files are written and read by the BigGustave package.
using System;
using BigGustave;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            PngBuilder png = PngBuilder.Create(tex.width, tex.height, alpha);
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    Color c = tex.pixels[y * tex.width + x];
                    png.SetPixel(new Pixel(ToByte(c.r), ToByte(c.g), ToByte(c.b), alpha ? ToByte(c.a) : (byte)255, false), x, tex.height - 1 - y);  // PNG rows run top to bottom
                }
            }
            return png.Save();
        }

        // Resizes the texture to the image; false (texture unchanged) when the data is no PNG the package reads.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            Png png;
            try
            {
                png = Png.Open(data);
            }
            catch (Exception)
            {
                return false;
            }
            Color[] loaded = new Color[png.Width * png.Height];
            for (int y = 0; y < png.Height; y++)
            {
                for (int x = 0; x < png.Width; x++)
                {
                    Pixel p = png.GetPixel(x, png.Height - 1 - y);
                    loaded[y * png.Width + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
                }
            }
            tex.Load(png.Width, png.Height, loaded);
            return true;
        }

        static byte ToByte(float v)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
        }
    }
}
