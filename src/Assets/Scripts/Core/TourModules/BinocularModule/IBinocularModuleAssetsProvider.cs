/*
 * Loads separate texture sets for the left and right eye at a tour point, and releases both sets
 * together in one call, keyed by the same point id.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public interface IBinocularModuleAssetsProvider
    {
        // Текстуры для каждого глаза из набора
        UniTask<Texture2D[]> GetTexturesForPointLeftEyeAsync(int pointId, CancellationToken cancellationToken = default);
        UniTask<Texture2D[]> GetTexturesForPointRightEyeAsync(int pointId, CancellationToken cancellationToken = default);
        
        void FreeTextures(int pointId, Texture2D[] leftEye, Texture2D[] rightEye);
    }
}
