/*
 * Adds to a model root a child cube whose size is the combined bounds of every mesh renderer
 * beneath it, made 1% larger on each axis.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core.TourModules.ModelModule;

namespace Core.TourBuilder.Hacks
{
    public static class ModelWrapper
    {
        public static GameObject Wrap(GameObject root)
        {
            List<Bounds> bounds =
                root.GetComponentsInChildren<MeshRenderer>().Select(r => r.bounds).ToList();

            Aabb totalBounds = new Aabb();
            totalBounds.Recalculate(bounds);

            var wrap = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Destroys the cube's default material instance. The name ending in "_fake" makes
            // MaterialController.IsFake treat this renderer as a fake.
            Object.Destroy(wrap.GetComponent<MeshRenderer>().material);
            wrap.name = "Wrap (_fake)";

            wrap.transform.position = totalBounds.Bounds.center;
            // Renderer bounds are in world space, so position and scale are set before parenting;
            // for example, a 10×3×8 extent gives a 10.1×3.03×8.08 cube.
            wrap.transform.localScale = totalBounds.Bounds.size * 1.01f;
            wrap.transform.parent = root.transform;

            return wrap;
        }
    }
}
