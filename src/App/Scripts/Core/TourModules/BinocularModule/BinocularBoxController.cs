/*
 * Creates one cube per eye for a stereo view, each with its own material and layer, and parents
 * each cube to its eye's transform. Both cubes start hidden. EnableBoxes and DisableBoxes switch
 * them together, and Dispose destroys them.
 */
using System;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularBoxController : IDisposable
    {
        private readonly GameObject leftBoxObject;
        private readonly GameObject rightBoxObject;

        public BinocularBoxController(string leftBoxLayer, string rightBoxLayer, Transform leftEyeTransform,
                                      Transform rightEyeTransform, Material leftMaterial, Material rightMaterial)
        {
            leftBoxObject = CreateBox("TrueBinocularModule::LeftBox", leftMaterial, LayerMask.NameToLayer(leftBoxLayer));
            rightBoxObject = CreateBox("TrueBinocularModule::RightBox", rightMaterial, LayerMask.NameToLayer(rightBoxLayer));

            // Passing false for worldPositionStays keeps the cube's local pose, so it is centred
            // on the eye and spans 5 units each way.
            leftBoxObject.transform.SetParent(leftEyeTransform, false);
            rightBoxObject.transform.SetParent(rightEyeTransform, false);
            // The boxes stay hidden until a caller runs EnableBoxes.
            DisableBoxes();
        }

        public void DisableBoxes()
        {
            leftBoxObject.SetActive(false);
            rightBoxObject.SetActive(false);
        }

        public void EnableBoxes()
        {
            leftBoxObject.SetActive(true);
            rightBoxObject.SetActive(true);
        }

        /// <summary>
        /// The int layer from NameToLayer converts implicitly to LayerMask and back to int when it
        /// is assigned to box.layer.
        /// </summary>
        private static GameObject CreateBox(string name, Material material, LayerMask layer)
        {
            var box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = name;
            // The collider is removed so the box takes no part in physics or raycasts.
            // Object.Destroy defers the removal until the end of the current frame.
            UnityEngine.Object.Destroy(box.GetComponent<Collider>());
            box.GetComponent<MeshRenderer>().material = material;
            box.layer = layer;
            // A scale of 5 on every axis makes the cube reach 2.5 units from the eye in each
            // direction.
            box.transform.localScale = Vector3.one * 5;
            return box;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(leftBoxObject);
            UnityEngine.Object.Destroy(rightBoxObject);
        }
    }
}
