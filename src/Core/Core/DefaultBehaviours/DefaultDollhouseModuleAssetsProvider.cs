/*
 * Provides the dollhouse module with its material library and with the textures the library names,
 * both located relative to the metadata's MTL URI. The library text is fetched through a string
 * accessor, split into lines and parsed; textures are fetched through a texture accessor and freed
 * by destroying them.
 */
using System;
using System.Threading;
using Core.TourModules.DollhouseModule;
using Core.Utils;
using Cysharp.Threading.Tasks;
using Core.Utils.ModelImport;
using UnityEngine;
using Core.Utils.TourMetaDataDeserializing;

namespace Core.DefaultBehaviours
{
    public class DefaultDollhouseModuleAssetsProvider : IDollhouseModuleAssetsProvider
    {
        private readonly IAccessor<Texture2D> texAsset;
        private readonly IAccessor<string> strAsset;
        private readonly Uri mtlUrl;
        private readonly Uri getMaterialTextureDestination;

        public DefaultDollhouseModuleAssetsProvider(IAccessor<Texture2D> texAsset, IAccessor<string> strAsset, TourMetaData meta)
        {
            this.texAsset = texAsset;
            this.strAsset = strAsset;
            mtlUrl        = meta.Mtl;
        }


        /// <summary>
        /// The name is resolved against the MTL URI, so "wall.jpg" against ".../model/scene.mtl"
        /// replaces the last path segment and yields ".../model/wall.jpg".
        /// </summary>
        public UniTask<Texture2D> GetTextureAsync(string name, CancellationToken cancellationToken) => 
            texAsset.Get(new Uri(mtlUrl, name), cancellationToken);

        public async UniTask<MaterialLibraryImporter.MaterialLibrary> GetMaterialLibrary(CancellationToken cancellationToken)
        {
            try
            {
                // Any failure in fetching or parsing is rethrown as a new exception that carries
                // the original as its inner exception.
                return MaterialLibraryImporter.GetMaterialLibrary((await strAsset.Get(mtlUrl, cancellationToken)).Split('\n'));
            }
            catch (Exception e)
            {
                throw new Exception("Getting material library exception", e);
            }
        }

        public void FreeTexture(Texture2D texture) => 
            UnityEngine.Object.Destroy(texture);
    }
}
