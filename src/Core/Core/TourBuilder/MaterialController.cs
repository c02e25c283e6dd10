/*
 * Switches a mesh hierarchy between its own materials and a shared replacement material, and turns
 * a set of fake objects on and off. At construction, renderers are split into fakes, whose names
 * contain "_fake", and usual ones. DisableRenderers stores each renderer's current material by
 * name and swaps in the static replacement material; EnableRenderers restores the stored materials
 * and turns the renderers on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Core.TourBuilder
{
    public class MaterialController
    {
        private GameObject meshContainer;
        private readonly GameObject[] fakes;
        private readonly MeshRenderer[] renderers;
        public readonly MeshRenderer[] FakesRenderers;
        public readonly MeshRenderer[] UsualRenderers;

        /// <summary>
        /// Keyed by renderer name, so two renderers with the same name share one remembered
        /// material.
        /// </summary>
        private SortedDictionary<string, Material> tmpMaterials = new SortedDictionary<string, Material>();
        /// <summary>
        /// Created once, when the type is first used; HideAndDontSave keeps it out of the hierarchy
        /// and stops it from being unloaded with scenes.
        /// </summary>
        private static Material zMaterial = MakeZMaterial();


        public void AttachSharedMaterial(Material sharedMaterial)
        {
            for (int i = 0; i < UsualRenderers.Length; ++i)
            {
                UsualRenderers[i].sharedMaterial = sharedMaterial;
                tmpMaterials[UsualRenderers[i].name] = UsualRenderers[i].sharedMaterial;
            }
        }
        
        public void AttachFakeSharedMaterial(Material sharedMaterial)
        {
            for (int i = 0; i < FakesRenderers.Length; ++i)
            {
                FakesRenderers[i].sharedMaterial = sharedMaterial;
                tmpMaterials[FakesRenderers[i].name] = FakesRenderers[i].sharedMaterial;
            }
        }
        
        public static Material MakeZMaterial()
        {
            var zMask = new Material(Shader.Find("Velvovex/ZWriteMask"));
            zMask.hideFlags = HideFlags.HideAndDontSave;
            return zMask;
        }

    
        public MaterialController(GameObject meshContainer, GameObject[] fakes)
        {
            Debug.Log("zMaterial is " + zMaterial);
            this.meshContainer = meshContainer;
            this.fakes = fakes;
            // This array includes the fakes only if they are children of meshContainer;
            // UsualRenderers is the subset whose names lack "_fake".
            renderers = meshContainer.GetComponentsInChildren<MeshRenderer>().ToArray();
            FakesRenderers = fakes.Select(fake => fake.GetComponent<MeshRenderer>()).ToArray();
            UsualRenderers = renderers.Where(renderer => !IsFake(renderer)).ToArray();
        }

        public static bool IsFake(MeshRenderer renderer) =>
            renderer.name.Contains("_fake");

        public void EnableRenderers()
        {
            try
            {
                foreach (var renderer in renderers)
                {
                    // Every renderer name must already have an entry from DisableRenderers or an
                    // Attach method. A stored null leaves the renderer with no material, and a
                    // missing name throws, which is logged and rethrown.
                    renderer.sharedMaterial = null;
                    var mat = tmpMaterials[renderer.name];
                    if (mat != null)
                        renderer.sharedMaterial = mat;

                    renderer.enabled = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public void DisableRenderers()
        {
            Debug.LogWarning("disable!");
            // The wrap cube built by ModelWrapper is skipped, so its material is neither recorded
            // nor swapped for the replacement.
            foreach (var renderer in renderers.Where(r => !r.name.Equals("Wrap (_fake)")))
            {
                tmpMaterials[renderer.name] = renderer.sharedMaterial;
                renderer.sharedMaterial = zMaterial;
            }
        }

        public void EnableFakes()
        {
            foreach (var fake in fakes)
            {
                fake.SetActive(true);
            }
        }

        public void DisableFakes()
        {
            foreach (var fake in fakes)
            {
                fake.SetActive(false);
            }
        }
    }
}
