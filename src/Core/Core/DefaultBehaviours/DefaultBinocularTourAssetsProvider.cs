/*
 * Loads the cubemap face textures for each eye at a tour point through a texture accessor, with
 * paths computed from tour metadata at a fixed resolution. The constructors capture the metadata
 * in path-evaluator delegates, and only the overload given a shadow controller also builds
 * shadow-aware evaluators. Both eye methods share one private loader, which tries the controller's
 * current shadows in order and falls back to the plain paths. Textures handed out here belong to
 * the caller until they are passed back to FreeTextures, which destroys them.
 */
using System;
using Core.TourModules.BinocularModule;
using Cysharp.Threading.Tasks;
using Core.Utils;
using System.Linq;
using System.Threading;
using Core.TourModules.ShadowModule;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.DefaultBehaviours
{
    public class DefaultBinocularTourAssetsProvider : IBinocularModuleAssetsProvider
    {
        private readonly IAccessor<Texture2D> texAsset;
        private readonly Func<int, System.Collections.Generic.IEnumerable<Uri>> texturesPathsEvaluatorLeftEye;
        private readonly Func<int, System.Collections.Generic.IEnumerable<Uri>> texturesPathsEvaluatorRightEye;
        private readonly IShadowController shadowController;
        private readonly Func<int, string, System.Collections.Generic.IEnumerable<Uri>> texturesShadowPathsEvaluatorLeftEye;
        private readonly Func<int, string, System.Collections.Generic.IEnumerable<Uri>> texturesShadowPathsEvaluatorRightEye;

        /// <summary>
        /// Without a shadow controller the shadow evaluators stay null, so Get goes straight to the
        /// plain per-eye paths.
        /// </summary>
        public DefaultBinocularTourAssetsProvider(TourMetaData meta, IAccessor<Texture2D> texAsset, int resolution)
        {
            this.texAsset = texAsset;
            texturesPathsEvaluatorLeftEye  = (point) => meta.GetLeftCubemapTexturesPaths(point, resolution);
            texturesPathsEvaluatorRightEye = (point) => meta.GetRightCubemapTexturesPaths(point, resolution);
        }

        /// <summary>
        /// Chains to the basic constructor first, so the plain evaluators exist as a fallback, then
        /// adds shadow-aware evaluators that pass a shadow id to the metadata.
        /// </summary>
        public DefaultBinocularTourAssetsProvider(TourMetaData meta, IAccessor<Texture2D> texAsset, int resolution, IShadowController shadowController)
        : this(meta, texAsset, resolution) 
        {
            this.shadowController = shadowController;
            texturesShadowPathsEvaluatorLeftEye  = (point, shadowId) => meta.GetLeftCubemapTexturesPaths(point, resolution, shadowId);
            texturesShadowPathsEvaluatorRightEye = (point, shadowId) => meta.GetRightCubemapTexturesPaths(point, resolution, shadowId);
        }

        public UniTask<Texture2D[]> GetTexturesForPointLeftEyeAsync(int pointId, CancellationToken cancellationToken) 
            => Get(pointId, true, cancellationToken);
        public UniTask<Texture2D[]> GetTexturesForPointRightEyeAsync(int pointId, CancellationToken cancellationToken)
            => Get(pointId, false, cancellationToken);

        /// <summary>
        /// The point id is not used; each array is destroyed texture by texture, and either array
        /// may be null.
        /// </summary>
        public void FreeTextures(int pointId, Texture2D[] leftEye, Texture2D[] rightEye)
        {
            Clear(leftEye);
            Clear(rightEye);
        }

        private void Clear(Texture2D[] textures)
        {
            if (textures is null)
                return;
            
            foreach (var tex in textures)
                Object.Destroy(tex);
        }

        /// <summary>
        /// Each yielded shadow is tried in turn: the default shadow id maps to the plain paths and
        /// any other id to the shadow paths. All textures of one path list load concurrently, and
        /// the first list that loads without throwing is returned. If every attempt throws, or no
        /// controller is set, the plain paths for the eye are loaded, and an exception from that
        /// final load reaches the caller.
        /// </summary>
        private async UniTask<Texture2D[]> Get(int pointId, bool isLeft, CancellationToken cancellationToken = default)          
        {
            if (shadowController != null && texturesShadowPathsEvaluatorLeftEye != null && texturesShadowPathsEvaluatorRightEye != null)
            {
                foreach (var current in shadowController.CurrentShadow())
                {
                    try{
                        // WhenAll keeps the order of its inputs, so the returned array lines up
                        // with the faces in the order the metadata lists their paths.
                        return await UniTask.WhenAll((
                            current == JsonTourMetaData.Shadow.DefaultId ? 
                            isLeft ? texturesPathsEvaluatorLeftEye(pointId) : texturesPathsEvaluatorRightEye(pointId)
                            : (isLeft ? texturesShadowPathsEvaluatorLeftEye(pointId, current) : texturesShadowPathsEvaluatorRightEye(pointId, current))
                            ).Select(url => texAsset.Get(url, cancellationToken)));
                    } 
                    catch(Exception _){}
                }
            }
            return await UniTask.WhenAll((isLeft ? texturesPathsEvaluatorLeftEye(pointId) : texturesPathsEvaluatorRightEye(pointId)).Select(url => texAsset.Get(url, cancellationToken)));
        }
    }
}
