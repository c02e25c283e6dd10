/*
 * Builds, fades and tears down overlay materials for the model's batched renderers during the
 * dollhouse transition. PullAssets loads the material library and creates one projector material
 * for each distinct renderer-name prefix found in the library. It then loads every referenced
 * texture in parallel and binds each texture to its material. Tween01 appends those materials to
 * each renderer's shared materials and fades alpha from 0 to 1. Tween10 waits, fades back to 0,
 * removes the materials, turns the fakes back on and frees everything. PullAssets must complete
 * before Tween01, because compositeMaterial is created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.TourBuilder;
using Core.Utils;
using Core.Utils.ModelImport;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.TourModules.DollhouseModule
{
    public class DollhouseMaterialStrategyForBatchedMeshes : IDollhouseMaterialStrategy
    {
        /// <summary>
        /// Both values are in seconds. Each fade lasts 0.3 s, and Tween10 waits about 1.05 s before
        /// it starts fading out.
        /// </summary>
        private const float                 fractionUvTweenDuration = 0.3f;
        private const float                 fractionUvTweenDelay = 1.0500001f;
        private readonly MaterialController materialController;
        private readonly IDollhouseModuleAssetsProvider assets;
        /// <summary>
        /// This stays null until PullAssets gets past its first cancellation check.
        /// </summary>
        public           CompositeMaterial              compositeMaterial;
        /// <summary>
        /// This array is in the same order as ReferencesToTextures at load time. FreeAssets hands
        /// each texture back to the provider.
        /// </summary>
        private          Texture2D[]                    textures;

        /// <summary>
        /// The module calls this right after constructing the strategy, before assets are pulled,
        /// so the fakes and renderers are on from the start of the transition.
        /// </summary>
        public void EnableMaterial()
        {
            Debug.Log("--1");
            materialController.EnableFakes();
            Debug.Log("--2");
            materialController.EnableRenderers();
            Debug.Log("--3");

        }
        

        public DollhouseMaterialStrategyForBatchedMeshes(MaterialController materialController,
                                                         IDollhouseModuleAssetsProvider dollhouseModuleAssetsProvider)
        {
            this.materialController = materialController;
            assets = dollhouseModuleAssetsProvider;
        }

        /// <summary>
        /// Takes the text before the first '/'. For example, "Wall/part3" gives "Wall", while
        /// "Floor" has no slash and gives null. A null name gets no overlay material.
        /// </summary>
        private static string GetMaterialName(MeshRenderer r)
        {
            int index = r.name.IndexOf('/');
            return index != -1 ? r.name.Substring(0, index) : null;
        }

        public async UniTask PullAssets(CancellationToken cancellationToken)
        {
            // Returning here leaves compositeMaterial null.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            
            MaterialLibraryImporter.MaterialLibrary mtl = await assets.GetMaterialLibrary(cancellationToken);
            compositeMaterial = new CompositeMaterial(mtl);
            
            // Renderers whose names share a prefix get one shared material. The return value is
            // ignored because only the creation matters here.
            foreach (MeshRenderer r in materialController.UsualRenderers  )
            {
                compositeMaterial.GetOrCreate(GetMaterialName(r));
            }
            
            Debug.Log(
                    $"Количество референсов на текстуры : {compositeMaterial.ReferencesToTextures.Count()}"
            );
            // UniTask.WhenAll returns results in the order of its inputs, so textures[i] belongs
            // to the i-th reference.
            textures = await UniTask.WhenAll(compositeMaterial.ReferencesToTextures
                    .Select(name => assets.GetTextureAsync(name, cancellationToken)));

            // On cancellation the loaded textures are already in the field, so FreeAssets can
            // still release them.
            if (cancellationToken.IsCancellationRequested) return;

            // This relies on the unchanged set enumerating in the same order as in the Select
            // above. The set holds no duplicates, so ToDictionary cannot hit a repeated key.
            Dictionary<string, Texture2D> texsDict = compositeMaterial.ReferencesToTextures
                    .Zip(textures, (name, tex) => new KeyValuePair<string, Texture2D>(name, tex))
                    .ToDictionary(pair => pair.Key, pair => pair.Value);

            // Every material's reference was added to the set in GetOrCreate, so each lookup in
            // SetTextures finds a texture.
            compositeMaterial.SetTextures(texsDict);
        }

        public async UniTask Tween01(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The materials are attached while alpha is still 0, so the fade starts from
            // invisible.
            AttachToRenderers(materialController.UsualRenderers);

            // The tween calls SetAlpha with eased values from 0 to 1 over 0.3 s.
            await Tween.DoInOutCubicFloat(compositeMaterial.SetAlpha, 0, 1, fractionUvTweenDuration, cancellationToken);
        }

        public async UniTask Tween10(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An alpha of 0 means nothing is visible to fade out. The method returns early and
            // keeps the assets.
            if (compositeMaterial.Alpha <= 0)
            {
                return;
            }
            
            await UniTask.Delay(TimeSpan.FromSeconds(fractionUvTweenDelay), cancellationToken: cancellationToken);

            async UniTask tweenTask(CancellationToken token)
            {
                await Tween.DoInOutCubicFloat(compositeMaterial.SetAlpha, 1, 0, fractionUvTweenDuration, cancellationToken);
                token.ThrowIfCancellationRequested();
                DetachFromRenderers(materialController.UsualRenderers);
            }

            async UniTask enableFakesAndSkyboxTask(float waitTimeInSeconds, CancellationToken token)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(waitTimeInSeconds), cancellationToken: cancellationToken);
                token.ThrowIfCancellationRequested();
                materialController.EnableFakes();
            }
            
            // Both branches run at once. With a wait of 0, the fakes come back at the start of the
            // fade-out, not after it.
            await UniTask.WhenAll(
                    tweenTask(cancellationToken)
                    , enableFakesAndSkyboxTask(
                            waitTimeInSeconds:0, 
                            cancellationToken)
            );

            // Assets are freed only after both branches finish. A cancellation propagates out of
            // WhenAll before this line, so they are not freed.
            FreeAssets();
        }

        /// <summary>
        /// Destroys the materials but keeps the emptied CompositeMaterial, then returns each
        /// texture to the provider. Clearing the array makes a second call skip the texture loop.
        /// </summary>
        public void FreeAssets()
        {
            compositeMaterial?.Destroy();
            if (textures == null)
            {
                return;
            }

            foreach (Texture2D texture in textures)
            {
                assets.FreeTexture(texture);
            }

            textures = null;
        }

        public void Dispose()
        {
            FreeAssets();
        }

        /// <summary>
        /// Every renderer is enabled, even one that gets no overlay material because its name has
        /// no match.
        /// </summary>
        private void AttachToRenderers(IEnumerable<MeshRenderer> renderers)
        {
            foreach (MeshRenderer renderer in renderers)
            {
                renderer.enabled = true;
                AddSharedMaterialForRenderer(renderer);
            }
        }

        /// <summary>
        /// This undoes AttachToRenderers by taking this strategy's material back out of each
        /// renderer's list.
        /// </summary>
        private void DetachFromRenderers(IEnumerable<MeshRenderer> renderers)
        {
            foreach (MeshRenderer renderer in renderers)
            {
                RemoveSharedMaterialForRenderer(renderer);
            }
        }

        private void RemoveSharedMaterialForRenderer(MeshRenderer renderer)
        {
            ApplyActionToSharedMaterials(renderer, materials =>
                                                   {
                                                       // List.Remove drops only the first matching entry
                                                       // and leaves the list unchanged if none matches.
                                                       materials.Remove(compositeMaterial.Get(GetMaterialName(renderer)));
                                                   });
        }

        private void AddSharedMaterialForRenderer(MeshRenderer renderer)
        {
            ApplyActionToSharedMaterials(renderer, materials =>
                                                   {
                                                       Material material = compositeMaterial.Get(GetMaterialName(renderer));
                                                       if (material != null)
                                                       {
                                                           materials.Add(material);
                                                       }
                                                   });
        }

        /// <summary>
        /// Shared materials are copied into a list, edited, then written back as an array, because
        /// assigning sharedMaterials is how the renderer's material set is replaced.
        /// </summary>
        private static void ApplyActionToSharedMaterials(Renderer r, Action<List<Material>> act)
        {
            var materials = new List<Material>();
            r.GetSharedMaterials(materials);
            act(materials);
            r.sharedMaterials = materials.ToArray();
        }

        /// <summary>
        /// Holds one projector material per library material name, matched by name, plus the set of
        /// texture references those materials need. Several names can point at one texture, and the
        /// set makes each texture load once.
        /// </summary>
        public class CompositeMaterial
        {
            private readonly int                                         prop_texture;
            private readonly int                                         prop_alpha;
            private readonly Shader                                      shader;
            private          HashSet<string>                             referencesToTextures;
            private          HashSet<Material>                           materials;
            private readonly MaterialLibraryImporter.MaterialLibrary mtl;
            /// <summary>
            /// This is the last value passed to SetAlpha. It starts at 0 before any fade.
            /// </summary>
            public           float                                       Alpha { get; private set; }
            public IEnumerable<string> ReferencesToTextures => referencesToTextures;

            public CompositeMaterial(MaterialLibraryImporter.MaterialLibrary mtl)
            {
                prop_texture = Shader.PropertyToID("_MainTex");
                prop_alpha = Shader.PropertyToID("_Alpha");
                shader = Shader.Find("Velvovex/TextureProjector");
                this.mtl = mtl;
                materials = new HashSet<Material>();
                referencesToTextures = new HashSet<string>();
            }

            /// <summary>
            /// The indexer throws if a material's reference is missing, so the dictionary must
            /// cover every reference.
            /// </summary>
            public void SetTextures(Dictionary<string, Texture2D> textures)
            {
                foreach (Material material in materials)
                {
                    string reference = GetReferenceToTexture(material.name, mtl);
                    material.SetTexture(prop_texture, textures[reference]);
                }
            }

            /// <summary>
            /// Returns null for a null or empty name, or for a name absent from the library. A name
            /// that already has a material returns that material and adds nothing.
            /// </summary>
            public Material GetOrCreate(string materialName)
            {
                if (string.IsNullOrEmpty(materialName))
                {
                    return null;
                }
                
                Material material = Get(materialName);
                if (material != null)
                {
                    return material;
                }

                string textureRef = GetReferenceToTexture(materialName, mtl);
                if (string.IsNullOrEmpty(textureRef))
                {
                    return null;
                }
                
                // A render queue of 3001 is one past Unity's Transparent queue (3000), so this
                // overlay draws after default transparent geometry.
                material = new Material(shader)
                {
                    name = materialName, 
                    renderQueue = 3001
                };

                materials.Add(material);
                referencesToTextures.Add(textureRef);

                return material;
            }

            /// <summary>
            /// Does a linear search by material name. A null name never matches, because created
            /// materials always have non-empty names.
            /// </summary>
            public Material Get(string materialName)
            {
                foreach (Material material in materials)
                {
                    if (material.name == materialName)
                    {
                        return material;
                    }
                }
                
                return null;
            }

            /// <summary>
            /// Only the materials are cleared. The texture references stay in their set.
            /// </summary>
            public void Destroy()
            {
                foreach (Material material in materials)
                {
                    Object.Destroy(material);
                }

                materials.Clear();
            }

            public void SetAlpha(float value)
            {
                Alpha = value;
                foreach (Material material in materials)
                {
                    material.SetFloat(prop_alpha, value);
                }
            }

            /// <summary>
            /// Returns null when the library has no entry for the name, and GetOrCreate treats that
            /// as no material.
            /// </summary>
            private static string GetReferenceToTexture(string materialName, MaterialLibraryImporter.MaterialLibrary mtl)
            {
                return (mtl.ContainsKey(materialName)) ? mtl[materialName] : null;
            }
        }
    }
}
