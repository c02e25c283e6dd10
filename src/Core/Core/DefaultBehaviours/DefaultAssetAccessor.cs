/*
 * Routes asset requests for textures, audio clips and text to a separate helper loader for each
 * type, so one object can serve as the accessor for all three kinds of asset.
 */
using System;
using Cysharp.Threading.Tasks;
using Core.Utils;

using System.Threading;
using UnityEngine;

namespace Core.DefaultBehaviours
{
    public class DefaultAssetAccessor : IAccessor<Texture2D>, IAccessor<AudioClip>, IAccessor<string>

    {
        public UniTask<Texture2D> Get(Uri uri, CancellationToken cancellationToken = new CancellationToken())
        {
            return Texture2DAccessor.Get(uri, cancellationToken);
        }

        /// <summary>
        /// Implemented explicitly, as is the string version, so these two overloads are reachable
        /// only through the matching interface type; the texture Get is the only public one on the
        /// class.
        /// </summary>
        async UniTask<AudioClip> IAccessor<AudioClip>.Get(Uri uri, CancellationToken cancellationToken)
        {
            return Mp3Loader.Load(uri.AbsoluteUri, null);
        }
        UniTask<string> IAccessor<string>.Get(Uri uri, CancellationToken cancellationToken)
        {
            return StringAccessor.Get(uri, cancellationToken);
        }
    }

}
