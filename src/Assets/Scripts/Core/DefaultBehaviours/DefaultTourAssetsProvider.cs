/*
 * Loads the tour's model meshes and per-point cubemap textures through injected string and texture
 * accessors, and destroys them when asked. Meshes come from downloading the model text, parsing it
 * into object buffers and splitting each buffer into meshes. Texture URLs come from closures over
 * the tour metadata and resolution, built in the constructors. When a shadow controller is given,
 * the current shadow ids are tried in order before falling back to the plain paths. Callers own
 * the returned assets and hand them back to FreeTextures or FreeMesh.
 */
using Core.Utils.ModelImport;
using Core.Utils.TourMetaDataDeserializing;
using Cysharp.Threading.Tasks;
using Core.TourModules.ShadowModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

using static Core.Utils.TourMetaDataDeserializing.JsonTourMetaData;

namespace Core.DefaultBehaviours
{
    public class DefaultTourAssetsProvider : ITourAssetsProvider
    {
        private readonly Uri modelFilePath;
        private readonly IAccessor<string> strAsset;
        private readonly IAccessor<Texture2D> texAsset;
        
        /// <summary>
        /// Maps a point id to its texture URLs at the resolution fixed at construction.
        /// </summary>
        private readonly Func<int, IEnumerable<Uri>> texturesPathsEvaluator;
        /// <summary>
        /// This and the shadow path evaluator stay null unless the second constructor ran, and
        /// GetTexturesForPointAsync then goes straight to the plain paths.
        /// </summary>
        private readonly IShadowController shadowController;
        private readonly Func<int, string, IEnumerable<Uri>> texturesShadowPathsEvaluator;

        public DefaultTourAssetsProvider(TourMetaData meta, IAccessor<Texture2D> texAsset, IAccessor<string> strAsset, int resolution)
        {
            modelFilePath = meta.ModelFileUrl;
            this.texAsset = texAsset;
            this.strAsset = strAsset;
            // The closure captures meta and resolution, so paths are computed on each request
            // rather than once.
            texturesPathsEvaluator = point => meta.GetCenterCubemapTexturesPaths(point, resolution);
        }

        public DefaultTourAssetsProvider(TourMetaData meta, IAccessor<Texture2D> texAsset, IAccessor<string> strAsset, int resolution, IShadowController shadowController) 
            : this(meta, texAsset, strAsset, resolution)
        {
            this.shadowController = shadowController;
            // Same lookup as the plain evaluator, with a shadow id added.
            this.texturesShadowPathsEvaluator = (point, shadowId) => meta.GetCenterCubemapTexturesPaths(point, resolution, shadowId); 
        }

        /// <summary>
        /// Material "wood" with group "floor" gives "wood/floor"; an empty or null material name
        /// gives just "floor".
        /// </summary>
        private static string EvaluateMeshName(ObjectDataBuffer objectData) 
            => string.IsNullOrEmpty(objectData.MaterialName) ? objectData.ObjectGroup
                                                             : $"{objectData.MaterialName}/{objectData.ObjectGroup}";

        public async UniTask<Mesh[]> GetMeshesAsync(CancellationToken cancellationToken = default)
        {
            // A null string from the accessor still yields an empty builder, so it is rejected by
            // the length check below.
            StringBuilder strBuilder = new StringBuilder(await strAsset.Get(modelFilePath, cancellationToken));
            
            if (strBuilder == null || strBuilder.Length == 0) { throw new Exception("GetMeshesAsync :: Получена null или пустая строка данных модели"); }

            // The parser takes no token, so cancellation is checked before and after parsing
            // instead.
            cancellationToken.ThrowIfCancellationRequested();
            (List<ObjectDataBuffer> objectBuffers, VertexDataBuffer vertexDataBuffer) =
                await ObjParser.ParseObjectsAsync(strBuilder);

            cancellationToken.ThrowIfCancellationRequested();
            // Each object buffer yields its own meshes, concatenated in buffer order; with no
            // buffers at all, Aggregate without a seed throws InvalidOperationException.
            return objectBuffers.Select(buffer => MeshExtractorFromObjects.ExecuteWithDividing(buffer, vertexDataBuffer, EvaluateMeshName))
                                .Aggregate((a, b) => a.Concat(b))
                                .ToArray();
        }

        public async UniTask<Texture2D[]> GetTexturesForPointAsync(int pointId, CancellationToken cancellationToken)
        {
            if (shadowController != null && texturesShadowPathsEvaluator != null)
            {
                // Shadow ids are tried in the order the controller yields them, and the first
                // whose full texture set loads is returned.
                foreach (var shadowId in shadowController.CurrentShadow())
                {
                    // A failure for one shadow id is swallowed and the next id is tried.
                    try
                    {
                        // The default shadow id maps to the plain paths; WhenAll returns textures
                        // in path order and fails if any single download fails.
                        return await UniTask.WhenAll((shadowId == Shadow.DefaultId
                                                         ? texturesPathsEvaluator.Invoke(pointId)
                                                         : texturesShadowPathsEvaluator.Invoke(pointId, shadowId))
                                                     .Select(url => texAsset.Get(url, cancellationToken)));
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }

            // Reached with no shadow setup, no shadow ids, or every shadow id failing; errors here
            // propagate to the caller.
            return await UniTask.WhenAll(texturesPathsEvaluator.Invoke(pointId)
                .Select(url => texAsset.Get(url, cancellationToken)));
        }

        public void FreeTextures(int pointId, Texture2D[] textures)
        {
            if (textures == null) { return; }
            foreach (var tex in textures)
            {
                // Unity delays the actual destruction until after the current Update loop, so the
                // textures stay usable until then.
                UnityEngine.Object.Destroy(tex);
            }
        }

        public void FreeMesh(Mesh mesh)
        {
            UnityEngine.Object.Destroy(mesh);
        }
        
    }
}
