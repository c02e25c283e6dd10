/*
 * Builds an uncompressed cubemap from six face textures given in the tour's face order. It copies
 * each texture's pixels into its face and uploads once at the end.
 */
using System.Linq;
using UnityEngine;

namespace Core.Utils
{
    public static class TextureArrayToCubemap
    {
        // Порядок граней тура: f, b, u, d, r, l
        private static readonly CubemapFace[] faces =
        {
            CubemapFace.PositiveZ, CubemapFace.NegativeZ, CubemapFace.PositiveY,
            CubemapFace.NegativeY, CubemapFace.PositiveX, CubemapFace.NegativeX
        };

        public static Cubemap Execute(Texture2D[] textures)
        {
            // A null array or any null texture gives null. Size comes from the first texture, and
            // six entries are required.
            if (textures == null || textures.Any(texture => texture == null))
            {
                return null;
            }

            var cubemap = new Cubemap(textures[0].width, TextureFormat.RGBA32, false);
            for (var i = 0; i < faces.Length; i++)
            {
                cubemap.SetPixels(textures[i].GetPixels(), faces[i]);
            }

            cubemap.Apply();
            return cubemap;
        }
    }
}
