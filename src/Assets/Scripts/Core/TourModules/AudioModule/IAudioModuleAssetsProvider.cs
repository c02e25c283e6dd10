/*
 * Loads audio clips by URI with optional cancellation, and releases clips handed back through
 * FreeClip.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using UnityEngine;

namespace Core.TourModules.AudioModule
{
    // Провайдер ассетов для иммерсивного звука
    public interface IAudioModuleAssetsProvider
    {
        UniTask<AudioClip> GetClip(Uri uri, CancellationToken cancellationToken = default);
        void FreeClip(AudioClip clip);
    }
}
