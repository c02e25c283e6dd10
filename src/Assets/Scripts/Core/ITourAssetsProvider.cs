/*
 * Contract for loading the tour model's meshes and each point's textures, and for releasing them
 * once the caller is done.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Core
{
    public interface ITourAssetsProvider
    {
        // Модель
        UniTask<Mesh[]> GetMeshesAsync(CancellationToken cancellationToken = default);
        // Текстуры для точки
        UniTask<Texture2D[]> GetTexturesForPointAsync(int pointId, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Releases textures previously returned for the given point.
        /// </summary>
        void FreeTextures(int pointId, Texture2D[] textures);
        // Освобождение/удаление мешей
        void FreeMesh(Mesh mesh);
    }
}
