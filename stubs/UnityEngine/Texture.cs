// Стенд Unity: текстуры (Texture2D, Cubemap) с пикселями в памяти, строка 0 снизу, как в Unity.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Clamp = 1
    }

    public enum FilterMode
    {
        Bilinear = 1
    }

    public enum CubemapFace
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public int anisoLevel { get; set; } = 1;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        protected static Color[] Copy(Color[] from, Color[] to)
        {
            Array.Copy(from, to, to.Length);
            return to;
        }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The format and mipChain arguments are ignored, so this stub has no format property and
        /// no mip levels, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels() => Copy(pixels, new Color[pixels.Length]);

        public void SetPixels(Color[] colors) => Copy(colors, pixels);

        /// <summary>
        /// This does nothing because the pixels stay in memory and GetPixels sees SetPixels at
        /// once. In Unity, Apply uploads the changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Cubemap : Texture
    {
        private readonly Color[][] faces = new Color[6][];

        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            this.width = width;
            height = width;
            this.format = format;
            for (int i = 0; i < faces.Length; i++)
            {
                faces[i] = new Color[width * width];
            }
        }

        public TextureFormat format { get; }

        public void SetPixels(Color[] colors, CubemapFace face) => Copy(colors, faces[(int)face]);

        public Color[] GetPixels(CubemapFace face) => Copy(faces[(int)face], new Color[width * width]);

        public void Apply()
        {
        }
    }
}
