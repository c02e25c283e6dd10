/*
 * Downloads a URI with an HTTP GET and returns the response body decoded as UTF-8, throwing on
 * HTTP or network errors.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

namespace Core.DefaultBehaviours
{
    public static class StringAccessor
    {
        public static async UniTask<string> Get(Uri uri, CancellationToken cancellationToken)
        {
            using UnityWebRequest uwr = await UnityWebRequest.Get(uri)
                                                       .SendWebRequest()
                                                       .ToUniTask(cancellationToken: cancellationToken);

            uwr.ThrowIfError();

            // The bytes are decoded as UTF-8 whatever charset the server reports.
            return Encoding.UTF8.GetString(uwr.downloadHandler.data);
        }
    }
}
