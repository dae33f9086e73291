// Stand-in for Unity's textures and the bit of the renderer that draws them: Texture, Texture2D (pixels kept in memory,
// row 0 at the bottom; PNG/JPG through StbImageSharp/StbImageWriteSharp), RenderTexture (a pixel buffer), Graphics and GL
// (SetRenderTarget, LoadPixelMatrix, Clear, DrawTexture blitting by bilinear sampling), and Sprite.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public class Texture : Object
    {
        int w, h;

        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // The pixels the stand-in renderer samples (row 0 at the bottom), or null for textures it cannot draw.
        internal virtual Color[] PixelData => null;

        internal static int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (mode == TextureWrapMode.Clamp) return v < 0 ? 0 : v >= size ? size - 1 : v;
            v %= size;
            return v < 0 ? v + size : v;
        }

        // Bilinear sample at normalized (u, v); v = 0 is the bottom row.
        internal Color Sample(float u, float v)
        {
            Color[] px = PixelData;
            int tw = width, th = height;
            float x = u * tw - 0.5f, y = v * th - 0.5f;
            // Trilinear is drawn the same as Bilinear, since this stub keeps no mip levels to
            // blend between.
            if (filterMode == FilterMode.Point)
                return px[Wrap((int)Math.Floor(u * tw), tw, wrapMode) + Wrap((int)Math.Floor(v * th), th, wrapMode) * tw];
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            int xa = Wrap(x0, tw, wrapMode), xb = Wrap(x0 + 1, tw, wrapMode);
            int ya = Wrap(y0, th, wrapMode) * tw, yb = Wrap(y0 + 1, th, wrapMode) * tw;
            Color bottom = Color.Lerp(px[ya + xa], px[ya + xb], fx);
            Color top = Color.Lerp(px[yb + xa], px[yb + xb], fx);
            return Color.Lerp(bottom, top, fy);
        }
    }

    public class Texture2D : Texture
    {
        int w, h;
        Color[] pixels;
        TextureFormat textureFormat;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored and only level 0 is kept, whereas Unity allocates the full mip chain
        /// when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.textureFormat = textureFormat;
            Allocate(width, height);
            // A new texture's memory holds 0xCD bytes, which reads as grey 205/255 in every channel.
            Fill(new Color(205 / 255f, 205 / 255f, 205 / 255f, 205 / 255f));
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, mipChain) { }

        public override int width { get => w; set => throw new NotSupportedException("Texture2D width is read-only; use Resize"); }
        public override int height { get => h; set => throw new NotSupportedException("Texture2D height is read-only; use Resize"); }
        public TextureFormat format => textureFormat;
        internal override Color[] PixelData => pixels;

        void Allocate(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
            w = width;
            h = height;
            pixels = new Color[w * h];
        }

        void Fill(Color c)
        {
            c = Store(c);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        }

        // What an 8-bit-per-channel texture of this format keeps of a colour.
        Color Store(Color c)
        {
            float r = Q(c.r), g = Q(c.g), b = Q(c.b), a = Q(c.a);
            switch (textureFormat)
            {
                case TextureFormat.RGB24: return new Color(r, g, b, 1f);
                case TextureFormat.Alpha8: return new Color(1f, 1f, 1f, a);
                default: return new Color(r, g, b, a);
            }
        }

        static byte B(float v) => (byte)(v <= 0f ? 0 : v >= 1f ? 255 : (int)(v * 255f + 0.5f));
        static float Q(float v) => B(v) / 255f;

        static void CheckMip(int miplevel)
        {
            // Unity accepts any mip level the texture has, but this stub throws for every level
            // other than 0.
            if (miplevel != 0) throw new NotSupportedException("Only mip level 0 is kept by this stand-in");
        }

        void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + ", " + y + ", " + blockWidth + ", " + blockHeight
                    + ") for a " + w + "x" + h + " texture");
        }

        public Color GetPixel(int x, int y) => pixels[Wrap(x, w, wrapMode) + Wrap(y, h, wrapMode) * w];

        public void SetPixel(int x, int y, Color color) => pixels[Wrap(x, w, wrapMode) + Wrap(y, h, wrapMode) * w] = Store(color);

        public Color[] GetPixels(int miplevel = 0)
        {
            CheckMip(miplevel);
            return (Color[])pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
        {
            CheckMip(miplevel);
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * w + x, result, j * blockWidth, blockWidth);
            return result;
        }

        public void SetPixels(Color[] colors, int miplevel = 0) => SetPixels(0, 0, w, h, colors, miplevel);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            CheckMip(miplevel);
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * w + x + i] = Store(colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32(int miplevel = 0)
        {
            CheckMip(miplevel);
            var result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                result[i] = new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
            }
            return result;
        }

        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            CheckMip(miplevel);
            if (colors == null || colors.Length < pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = colors[i];
                pixels[i] = Store(new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f));
            }
        }

        // Uploading to the GPU: the stand-in renderer reads the pixels directly, so there is nothing to do.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Unity leaves the content undefined after a resize; here it is cleared.
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            // With no active RenderTexture, Unity reads from the screen instead. This stub logs an
            // error and leaves the pixels as they were.
            if (rt == null)
            {
                Debug.LogError("ReadPixels: there is no active RenderTexture to read from");
                return;
            }
            int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int j = 0; j < sh; j++)
                for (int i = 0; i < sw; i++)
                {
                    int rx = sx + i, ry = sy + j, tx = destX + i, ty = destY + j;
                    if (rx < 0 || ry < 0 || rx >= rt.width || ry >= rt.height || tx < 0 || ty < 0 || tx >= w || ty >= h) continue;
                    pixels[ty * w + tx] = Store(rt.pixels[ry * rt.width + rx]);
                }
        }

        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable afterwards. Unity drops its CPU
        /// copy, and later GetPixels calls on the texture fail.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            StbImageSharp.ImageResult image = null;
            if (png || jpg)
            {
                try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
                catch (Exception) { image = null; }
            }
            if (image == null)
            {
                SetPlaceholder();
                return false;
            }
            // JPG files load into RGB24, PNG files into ARGB32.
            textureFormat = jpg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            Allocate(image.Width, image.Height);
            byte[] d = image.Data;
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int k = row + x * 4;
                    pixels[y * w + x] = Store(new Color(d[k] / 255f, d[k + 1] / 255f, d[k + 2] / 255f, d[k + 3] / 255f));
                }
            }
            return true;
        }

        // Unity's stand-in image for data that is no image: an 8x8 red question mark on white.
        void SetPlaceholder()
        {
            string[] rows =
            {
                "........",
                "..####..",
                ".##..##.",
                ".....##.",
                "....##..",
                "...##...",
                "........",
                "...##...",
            };
            textureFormat = TextureFormat.ARGB32;
            Allocate(8, 8);
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                    pixels[y * 8 + x] = rows[7 - y][x] == '#' ? new Color(1f, 0f, 0f, 1f) : new Color(1f, 1f, 1f, 1f);
        }

        byte[] TopFirstBytes(int components)
        {
            var d = new byte[w * h * components];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    int k = ((h - 1 - y) * w + x) * components;
                    d[k] = B(c.r);
                    d[k + 1] = B(c.g);
                    d[k + 2] = B(c.b);
                    if (components == 4) d[k + 3] = B(c.a);
                }
            return d;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = textureFormat != TextureFormat.RGB24;
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopFirstBytes(alpha ? 4 : 3), w, h,
                alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopFirstBytes(3), w, h,
                StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Math.Clamp(quality, 1, 100));
            return stream.ToArray();
        }

        protected internal override Object CloneObject()
        {
            var copy = (Texture2D)base.CloneObject();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }
    }

    public class RenderTexture : Texture
    {
        int w, h;
        internal Color[] pixels;

        public static RenderTexture active { get; set; }

        /// <summary>
        /// depth is only stored: no depth buffer is made, and no drawing tests against it.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            w = width;
            h = height;
            this.depth = depth;
            pixels = new Color[w * h];
        }

        /// <summary>
        /// Unity lets width and height be set while a RenderTexture has not been created yet, but
        /// this stub always throws.
        /// </summary>
        public override int width { get => w; set => throw new NotSupportedException("Resizing a RenderTexture is not supported by this stand-in"); }
        public override int height { get => h; set => throw new NotSupportedException("Resizing a RenderTexture is not supported by this stand-in"); }
        public int depth { get; set; }
        internal override Color[] PixelData => pixels;
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;

        // Draws the texture into the active render target over screenRect, given in the space GL.LoadPixelMatrix set.
        // As in Unity, the rect's yMin edge gets the texture's top row, and the default material alpha-blends.
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            RenderTexture rt = RenderTexture.active;
            Color[] src = texture.PixelData;
            if (rt == null || src == null || texture.width == 0 || texture.height == 0) return;
            for (int py = 0; py < rt.height; py++)
            {
                float my = GL.bottom + (py + 0.5f) / rt.height * (GL.top - GL.bottom);
                float fv = (my - screenRect.yMin) / screenRect.height;
                if (fv < 0f || fv >= 1f) continue;
                for (int px = 0; px < rt.width; px++)
                {
                    float mx = GL.left + (px + 0.5f) / rt.width * (GL.right - GL.left);
                    float fu = (mx - screenRect.xMin) / screenRect.width;
                    if (fu < 0f || fu >= 1f) continue;
                    Color s = texture.Sample(fu, 1f - fv);
                    int k = py * rt.width + px;
                    Color d = rt.pixels[k];
                    rt.pixels[k] = new Color(s.r * s.a + d.r * (1f - s.a), s.g * s.a + d.g * (1f - s.a),
                        s.b * s.a + d.b * (1f - s.a), s.a * s.a + d.a * (1f - s.a));
                }
            }
        }
    }

    public static class GL
    {
        internal static float left, right = 1f, bottom, top = 1f;

        /// <summary>
        /// Only the four bounds are kept, for DrawTexture to map render-target pixels to rect
        /// space. No projection matrix is set, unlike Unity, where the call sets one for all later
        /// GL drawing.
        /// </summary>
        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            GL.left = left;
            GL.right = right;
            GL.bottom = bottom;
            GL.top = top;
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            RenderTexture rt = RenderTexture.active;
            // clearDepth and depth are ignored because the render texture holds no depth buffer,
            // whereas Unity also clears depth when clearDepth is true.
            if (rt == null || !clearColor) return;
            for (int i = 0; i < rt.pixels.Length; i++) rt.pixels[i] = backgroundColor;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is given relative to the rect (0..1) and kept in pixels, as Unity reports it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height
                    + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
        }
    }
}
