/*
 * Builds the tour model. BuildModel loads meshes from the assets provider, and TourMesh.Build
 * turns each mesh into a child of the model root while collecting bounds and "fake" objects. A
 * MaterialController is then made from the root and those fakes. MeshBoundaries and
 * MaterialController stay null until BuildModel completes, and Dispose hands the meshes back to
 * the provider before destroying the root.
 */
using System.Collections.Generic;
using System.Threading;
using Core.TourBuilder;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace Core.TourModules.ModelModule
{
    public class ModelModule : IModule
    {
        private GameObject root;
        private ITourAssetsProvider assets;
        private Aabb boundaries;
        private Mesh[] meshes;

        public MaterialController MaterialController;

        public Aabb MeshBoundaries
        {
            get
            {
                return boundaries;
            }
        }

        public ModelModule(GameObject modelRoot, ITourAssetsProvider assets)
        {
            root = modelRoot;
            this.assets = assets;
        }

        public void Dispose()
        {
            // Null before BuildModel and after a first Dispose, so a second Dispose frees no mesh
            // again.
            if (meshes != null)
                foreach (var mesh in meshes)
                    assets.FreeMesh(mesh);            

            meshes = null;
            Object.Destroy(root);
        }

        public async UniTask BuildModel(CancellationToken cancellationToken = default)
        {
            List<GameObject> fakes;

            meshes = await assets.GetMeshesAsync(cancellationToken);

            TourMesh.Build(root, meshes, out boundaries, out fakes);

            MaterialController = new MaterialController(root, fakes.ToArray());
        }

        public void Bind(ITourComposition composition)
        {
        }
    }


    public static class TourMesh
    {
        /// <summary>
        /// Each mesh gets a child with a MeshFilter and a MeshCollider. Names ending in "_glass"
        /// get no MeshRenderer. Names ending in "_fake" go to fakes and add nothing to the bounds,
        /// so if every mesh is fake the Aabb receives an empty list.
        /// </summary>
        public static void Build(GameObject root, Mesh[] meshes, out Aabb aabb, out List<GameObject> fakes)
        {
            fakes = new List<GameObject>();
            aabb = new Aabb();
            List<Bounds> boundsBuffer = new List<Bounds>(meshes.Length);

            var parent = root.transform;
            foreach (Mesh mesh in meshes)
            {
                var go = new GameObject(mesh.name);
                go.AddComponent<MeshFilter>().mesh = mesh;
                var meshCollider=  go.AddComponent<MeshCollider>();
                go.transform.parent = parent;
                
                if (!mesh.name.EndsWith("_glass"))
                    go.AddComponent<MeshRenderer>();

                if (mesh.name.EndsWith("_fake"))
                    fakes.Add(go);
                else
                    boundsBuffer.Add(meshCollider.bounds);
            }

            aabb.Recalculate(boundsBuffer);

            // The object returned by ModelWrapper.Wrap is appended last, so fakes is never empty.
            fakes.Add(TourBuilder.Hacks.ModelWrapper.Wrap(root));
        }
    }
}
