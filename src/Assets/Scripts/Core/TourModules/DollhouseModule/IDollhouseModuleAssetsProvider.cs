/*
 * Fetches textures by name and the material library for the dollhouse model, and frees the
 * textures it handed out once the caller no longer needs them.
 */
using Core.Utils.ModelImport;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Core.TourModules.DollhouseModule
{
    public interface IDollhouseModuleAssetsProvider
    {
        // Текстура, подгружаемая по имени
        UniTask<Texture2D> GetTextureAsync(string name, CancellationToken cancellationToken = default);
        
        // Библиотека материалов по соглашению
        UniTask<MaterialLibraryImporter.MaterialLibrary> GetMaterialLibrary(CancellationToken cancellationToken = default);
        
        // Освобождение ассетов текстуры
        void FreeTexture(Texture2D texture);
    }
}
