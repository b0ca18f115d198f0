// Stand-in for UnityEngine (Unity engine, not on this machine): textures, render textures, sprites and fonts. Pixels of a Texture2D are kept on the CPU; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32,
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Depth,
        ARGBFloat,
        RFloat,
    }

    public enum FilterMode
    {
        Point,
    }

    public enum TextureWrapMode
    {
        Repeat,
    }

    public class Texture : Object
    {
        internal byte[] cpuData;

        public Texture() { }

        public int width { get; set; }
        public int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D() { pixels = new Color[0]; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must match the texture's width times height");
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// The bytes are kept apart from the pixels and their length is not checked, so GetPixels
        /// does not reflect them, unlike Unity, where loaded raw data becomes the pixels.
        /// </summary>
        public void LoadRawTextureData(byte[] data) => cpuData = (byte[])data.Clone();

        public void Apply() { }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this()
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTextureDescriptor descriptor { get; private set; }

        public RenderTexture() { }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
            width = desc.width;
            height = desc.height;
        }

        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        public Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public class Font : Object
    {
        public Font() { }

        // No fonts are rasterised here: the first name asked for stands for the font.
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            return new Font { name = fontnames.Length > 0 ? fontnames[0] : "" };
        }
    }
}
