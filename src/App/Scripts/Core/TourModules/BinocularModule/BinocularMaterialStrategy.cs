/*
 * Owns one material per eye, both built from the same cubemap projector shader, and writes per-eye
 * shader parameters to them. These are each eye's world position, each eye's cubemap, a rotation
 * matrix shared by both eyes and a shared alpha. ApplyCubemaps resets alpha to 0, so the
 * projection stays invisible until a later SetAlpha call. Dispose destroys both materials, and the
 * properties must not be used after that.
 */
using System;
using Core.Utils;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularMaterialStrategy : IDisposable
    {
        /// <summary>
        /// Property IDs are looked up once per class, not on every set call.
        /// </summary>
        private static readonly int prop_alpha = Shader.PropertyToID("_Alpha");
        private static readonly int prop_matrix = Shader.PropertyToID("mxA");
        private static readonly int prop_position = Shader.PropertyToID("posA");
        private static readonly int prop_cube = Shader.PropertyToID("cubeA");

        public BinocularMaterialStrategy()
        {
            Shader binocularShader = Shader.Find("Velvovex/BinocularCubemapProjector");
            LeftMaterial = new Material(binocularShader);
            RightMaterial = new Material(binocularShader);
        }

        public Material LeftMaterial { get; }
        public Material RightMaterial { get; }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(LeftMaterial);
            UnityEngine.Object.Destroy(RightMaterial);
        }

        public void UpdatePosition(Vector3 left, Vector3 right)
        {
            LeftMaterial.SetVector(prop_position, left);
            RightMaterial.SetVector(prop_position, right);
        }

        public void ApplyCubemaps(Cubemap leftCubemap, Cubemap rightCubemap, Quaternion quaternion)
        {
            LeftMaterial.SetTexture(prop_cube, leftCubemap);
            RightMaterial.SetTexture(prop_cube, rightCubemap);

            // Both eyes get the same matrix, built from a single quaternion, so the two cubemaps
            // stay aligned with each other.
            Matrix4x4 matrix = TourCubemapRotationToMatrix.Execute(quaternion);
            LeftMaterial.SetMatrix(prop_matrix, matrix);
            RightMaterial.SetMatrix(prop_matrix, matrix);

            // Alpha goes back to 0 here so new cubemaps never show at an old opacity.
            SetAlpha(0);
        }

        public void SetAlpha(float value)
        {
            LeftMaterial.SetFloat(prop_alpha, value);
            RightMaterial.SetFloat(prop_alpha, value);
        }
    }
}
