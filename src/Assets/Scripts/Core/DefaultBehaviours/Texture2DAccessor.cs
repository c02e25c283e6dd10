/*
 * Downloads an image from a URI as a Texture2D and sets its sampling settings before returning it;
 * the caller owns the texture.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.DefaultBehaviours
{
    public static class Texture2DAccessor
    {
        public static async UniTask<UnityEngine.Texture2D> Get(Uri uri, CancellationToken cancellationToken = default)
        {
            using UnityWebRequest uwr = await UnityWebRequestTexture.GetTexture(uri)
                                                              .SendWebRequest()
                                                              .ToUniTask(cancellationToken: cancellationToken);

            uwr.ThrowIfError();

            var tex2D = DownloadHandlerTexture.GetContent(uwr);

            // Clamp stops edge texels from blending with the opposite edge, and anisoLevel 1 with
            // bilinear filtering gives no anisotropic or cross-mip blending.
            tex2D.anisoLevel = 1;
            tex2D.wrapMode = TextureWrapMode.Clamp;
            tex2D.filterMode = FilterMode.Bilinear;
            
            return tex2D;
        }
    }
}
