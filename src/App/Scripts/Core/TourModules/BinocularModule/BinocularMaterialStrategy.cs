using System;
using Core.Utils;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularMaterialStrategy : IDisposable
    {
        private static readonly int prop_alpha = Shader.PropertyToID("_Alpha");
        private static readonly int prop_matrix = Shader.PropertyToID("mxA");
        private static readonly int prop_position = Shader.PropertyToID("posA");
        private static readonly int prop_cube = Shader.PropertyToID("cubeA");

        public BinocularMaterialStrategy()
        {
            Shader binocularShader = Shader.Find("Velvovex/BinocularCubemapProjector");
            LeftValue = new Material(binocularShader);
            RightValue = new Material(binocularShader);
        }

        public Material LeftValue { get; }
        public Material RightValue { get; }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(LeftValue);
            UnityEngine.Object.Destroy(RightValue);
        }

        public void UpdatePosition(Vector3 left, Vector3 right)
        {
            LeftValue.SetVector(prop_position, left);
            RightValue.SetVector(prop_position, right);
        }

        public void ApplyCubemaps(Cubemap leftCubemap, Cubemap rightCubemap, Quaternion quaternion)
        {
            LeftValue.SetTexture(prop_cube, leftCubemap);
            RightValue.SetTexture(prop_cube, rightCubemap);

            Matrix4x4 matrix = TourCubemapRotationToMatrix.Execute(quaternion);
            LeftValue.SetMatrix(prop_matrix, matrix);
            RightValue.SetMatrix(prop_matrix, matrix);

            SetAlpha(0);
        }

        public void SetAlpha(float value)
        {
            LeftValue.SetFloat(prop_alpha, value);
            RightValue.SetFloat(prop_alpha, value);
        }
    }
}
