/*
 * Supplies audio clips to the audio module by delegating loading to an injected clip accessor, and
 * releases them by destroying the Unity object.
 */
using System;
using Core.TourModules.AudioModule;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Core.DefaultBehaviours
{
    public class DefaultAudioModuleAssetsProvider : IAudioModuleAssetsProvider
    {

        private readonly IAccessor<AudioClip> clipAsset;


        public DefaultAudioModuleAssetsProvider(IAccessor<AudioClip> clipAsset)
        {
            this.clipAsset = clipAsset;
        }

        public UniTask<AudioClip> GetClip(Uri uri, CancellationToken cancellationToken)
        {
            return clipAsset.Get(uri, cancellationToken);
        }

        /// <summary>
        /// Unity defers destruction to the end of the current frame, so the clip must not be used
        /// again after this call.
        /// </summary>
        public void FreeClip(AudioClip clip)
        {
            UnityEngine.Object.Destroy(clip);
        }
    }
}
