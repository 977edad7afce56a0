// Stand-in for the Unity engine (UnityEngine): textures, render textures and Graphics.Blit.
// Textures hold real pixels (row 0 at the bottom, as in Unity); nothing draws into them, so a render
// texture stays blank (clear) until pixels are copied in with Blit.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        Depth = 1,
        RGB565 = 4,
        Default = 7
    }

    public class Texture : Object
    {
        internal Color[] pixels = new Color[0];
        int w, h;

        public int width { get { return w; } }
        public int height { get { return h; } }

        internal void Allocate(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Store(Color.clear);
        }

        internal virtual Color Store(Color c)
        {
            return c;
        }

        // Copies a rectangle of source pixels (null: a blank screen of that size) into dest;
        // pixels outside either one are skipped.
        internal static void Copy(Color[] src, int srcW, int srcH, int srcX, int srcY, int width, int height, Texture dest, int destX, int destY)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int sx = srcX + x, sy = srcY + y, dx = destX + x, dy = destY + y;
                    if (sx >= 0 && sy >= 0 && sx < srcW && sy < srcH && dx >= 0 && dy >= 0 && dx < dest.w && dy < dest.h)
                        dest.pixels[dy * dest.w + dx] = dest.Store(src == null ? Color.clear : src[sy * srcW + sx]);
                }
            }
        }
    }

    public class Texture2D : Texture
    {
        internal TextureFormat format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        // 8 bits a channel; a format without alpha reads alpha 1.
        internal override Color Store(Color c)
        {
            return new Color(Quantize(c.r), Quantize(c.g), Quantize(c.b), format == TextureFormat.RGB24 ? 1f : Quantize(c.a));
        }

        static float Quantize(float v)
        {
            return Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = Store(color);
        }

        // Uploads to the graphics card in Unity; the pixels here are already where they are read from.
        public void Apply()
        {
        }

        // Reads from RenderTexture.active, or from the screen when none is active (nothing is drawn there).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            int x = (int)source.x, y = (int)source.y, w = (int)source.width, h = (int)source.height;
            if (target == null)
                Copy(null, Screen.width, Screen.height, x, y, w, h, this, destX, destY);
            else
                Copy(target.pixels, target.width, target.height, x, y, w, h, this, destX, destY);
        }

        internal void Load(int width, int height, Color[] loaded)
        {
            format = TextureFormat.ARGB32;
            Allocate(width, height);
            for (int i = 0; i < loaded.Length; i++)
                pixels[i] = Store(loaded[i]);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height);
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture(width, height, 0);
        }

        // Frees the contents, as Unity does; the texture is blank when used again.
        public void Release()
        {
            Allocate(width, height);
        }

        // Unity only silences a performance warning with this.
        public void MarkRestoreExpected()
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null);
        }

        // Copies the source pixels into dest, scaled to its size (nearest pixel); the material's shader is
        // not run. A null dest is the screen, which holds no pixels here.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (source == null || dest == null || source.width == 0 || source.height == 0)
                return;
            Color[] result = new Color[dest.width * dest.height];
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                    result[y * dest.width + x] = source.pixels[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
            }
            dest.pixels = result;
        }
    }
}
