/*
 * Drives two materials built from one cubemap projector shader, a normal one and one with culling
 * off for fakes, that blend from a previous cubemap state to the current one. ApplyCubemap shifts
 * the current state into the previous slot, builds a new state from the given textures and loads
 * both states into both materials with the fraction at 0; Tween01 then animates the fraction to 1
 * and releases the previous state. Released textures go out through FreeTextures so the owner can
 * return them.
 */
using System;
using System.Threading;
using Core.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using static Core.TourModules.RegularModule.DefaultStrategyUtils;


namespace Core.TourModules.RegularModule
{

    public class RegularModuleMaterialStrategy : IDisposable
    {
        public Material RegularMaterial { get; }
        public Material RegularMaterialForFakes { get; }
        /// <summary>
        /// previousState is the default struct until the first ApplyCubemap, with null textures and
        /// a null cubemap.
        /// </summary>
        private MaterialState currentState;
        private MaterialState previousState;

        /// <summary>
        /// Освобождение Textures2D[] от применения
        /// </summary>
        public event Action<Texture2D[]> FreeTextures;

        public RegularModuleMaterialStrategy()
        {
            RegularMaterial = CreateMaterial();
            RegularMaterialForFakes = CreateMaterial();
            SetCulling(RegularMaterialForFakes, CullMode.Off);
            // Starts the materials at fraction 1, the end value of a blend.
            Tween01Immediately();
            // The starting state is built from an array of six null entries at the origin with no
            // rotation.
            currentState = new MaterialState(new Texture2D[6], Quaternion.identity, Vector3.zero);
        }

        public void ApplyCubemap(Texture2D[] texture, Vector3 position, Quaternion quaternion)
        {
            // Releases the state from two steps back before shifting current into previous.
            FreeTextures?.Invoke(previousState.Textures);
            UnityEngine.Object.Destroy(previousState.Cubemap);
            previousState = currentState;
            
            currentState = new MaterialState(texture,quaternion,position);
            // Both materials receive the same pair of states.
            DefaultStrategyUtils.ApplyCubemap(RegularMaterial, currentState, previousState);
            DefaultStrategyUtils.ApplyCubemap(RegularMaterialForFakes, currentState, previousState);
        }

        /// <summary>
        /// Плавная интерполяция между предыдущей и нынешней позициями
        /// </summary>
        public async UniTask Tween01(float fadeDurationInSec, CancellationToken cancellationToken)
        {
            // Negative durations are clamped to 0. If the tween is cancelled, the exception skips
            // the release below, and the previous state is released by the next ApplyCubemap or by
            // Dispose instead.
            await Tween.DoInOutCubicFloat(SetFraction, 0f, 1f, Mathf.Max(0f, fadeDurationInSec),cancellationToken);
            FreeTextures?.Invoke(previousState.Textures);
            UnityEngine.Object.Destroy(previousState.Cubemap);
        }

        public void Tween01Immediately()
        {
            SetFraction(1f);
        }

        private void SetFraction(float value)
        {
            DefaultStrategyUtils.SetFraction(RegularMaterial, value);
            DefaultStrategyUtils.SetFraction(RegularMaterialForFakes, value);
        }

        /// <summary>
        /// Releases both held states, then destroys both materials.
        /// </summary>
        public void Dispose()
        {
            FreeTextures?.Invoke(previousState.Textures);
            UnityEngine.Object.Destroy(previousState.Cubemap);
            FreeTextures?.Invoke(currentState.Textures);
            UnityEngine.Object.Destroy(currentState.Cubemap);
            UnityEngine.Object.Destroy(RegularMaterial);
            UnityEngine.Object.Destroy(RegularMaterialForFakes);
        }
    }

    /// <summary>
    /// Shader property IDs are looked up once and reused on every call.
    /// </summary>
    public static class DefaultStrategyUtils
    {
        private const string ShaderName = "Velvovex/CubemapProjector";

        private static readonly int prop_fraction = Shader.PropertyToID("Fraction");
        private static readonly int prop_matrixA = Shader.PropertyToID("mxA");
        private static readonly int prop_matrixB = Shader.PropertyToID("mxB");
        private static readonly int cull = Shader.PropertyToID("_Cull");
        private static readonly int cubeA = Shader.PropertyToID("cubeA");
        private static readonly int cubeB = Shader.PropertyToID("cubeB");

        public static void SetCulling(Material m, CullMode mode)
        {
            // Renders both faces when given CullMode.Off, as the fakes material is.
            m.SetInt(cull, (int)mode);
        }

        public static void SetFraction(Material m, float value)
        {
            m.SetFloat(prop_fraction, value);
        }

        public static Material CreateMaterial() => new Material(Shader.Find(ShaderName));


        public struct MaterialState
        {
            /// <summary>
            /// Builds the cubemap from the textures, and a matrix that first translates by
            /// -position, moving the point to the origin, and then applies the matrix made from the
            /// rotation.
            /// </summary>
            public MaterialState(Texture2D[] textures, Quaternion rotation, Vector3 position)
            {
                Cubemap = TextureArrayToCubemap.Execute(textures);
                TransformMatrix = TourCubemapRotationToMatrix.Execute(rotation) * Matrix4x4.Translate(-position);
                Textures = textures;
            }

            public Cubemap Cubemap { get; }
            public Matrix4x4 TransformMatrix { get; }
            public Texture2D[] Textures { get; }
        }

        /// <summary>
        /// Resets the fraction to 0, the value Tween01 starts from, with the previous state in
        /// cubeA/mxA and the new one in cubeB/mxB.
        /// </summary>
        public static void ApplyCubemap(Material m, MaterialState newState, MaterialState previousState)
        {
            SetFraction(m, 0f);
            m.SetTexture(cubeA, previousState.Cubemap);
            m.SetTexture(cubeB, newState.Cubemap);
            m.SetMatrix(prop_matrixA, previousState.TransformMatrix);
            m.SetMatrix(prop_matrixB, newState.TransformMatrix);
        }
    }
}
