/*
 * Shows a stereo panorama with a separate cubemap for each eye. GetInterruption loads the next
 * point's left and right textures ahead of the move, converts them to cubemaps and keeps them in
 * dataBuffer. If that load fails, it uses the regular point textures for both eyes and reports the
 * point id. OnMoveToPoint and OnMoveToPointImmediately fade the eye boxes out, apply the buffered
 * cubemaps with the point's rotation, and fade back in. GetInterruption must therefore run before
 * the move to the same point. Two buffers limit live textures to the shown set and the preloaded
 * set.
 */
using System;
using System.Threading;
using Core.TourBuilder;
using Core.Utils;

using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Quaternion = UnityEngine.Quaternion;

namespace Core.TourModules.BinocularModule
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithInheritors | ImplicitUseTargetFlags.Default)]
    public class TrueBinocularModule : BaseDisposableModule, IInterruptorModule, IMoveToPointModule
    {
        private readonly BinocularMaterialStrategy binocularMaterialStrategy;
        private readonly IBinocularModuleAssetsProvider binocularAssetsProvider;
        private readonly ITourAssetsProvider tourAssetsProvider;
        private readonly BinocularBoxController boxController;
        /// <summary>
        /// dataBuffer is the most recently loaded set, which the next move applies.
        /// dataToFreeBuffer is the set shown until that move, and the move releases it.
        /// </summary>
        private BinocularCubemapData dataBuffer;
        private BinocularCubemapData dataToFreeBuffer;
        
        /// <summary>
        /// Emits the id of a point that had to fall back to non-stereo textures.
        /// </summary>
        private readonly Subject<int> noBinocularTextures = new Subject<int>();
        public IObservable<int> NoBinocularTexturesAsObservable() => noBinocularTextures;
        private bool firstPoint = true;

        public TrueBinocularModule(Transform leftEyeTransform, Transform rightEyeTransform, ITourEnvironment env,
            string leftBoxLayer, string rightBoxLayer, IBinocularModuleAssetsProvider binocularAssetsProvider = null, ITourAssetsProvider tourAssetsProvider = null)
        {
            this.binocularAssetsProvider = binocularAssetsProvider;
            this.tourAssetsProvider = tourAssetsProvider;
            this.binocularMaterialStrategy = new BinocularMaterialStrategy();
            // The updater component gets both eye transforms and the shared material strategy. The
            // box controller below uses the same strategy's left and right materials, so both work
            // on one pair of materials.
            var strategyPositionUpdater = env.CreateGameObject("TrueBinocularModule::BinocularMaterialStrategyPositionUpdater").AddComponent<BinocularMaterialStrategyPositionUpdater>();
            strategyPositionUpdater.leftEye = leftEyeTransform;
            strategyPositionUpdater.rightEye = rightEyeTransform;
            strategyPositionUpdater.strategy = this.binocularMaterialStrategy;
            
            this.boxController = new BinocularBoxController(leftBoxLayer, rightBoxLayer, leftEyeTransform, rightEyeTransform,
            this.binocularMaterialStrategy.LeftMaterial, this.binocularMaterialStrategy.RightMaterial);
        }

        public void Bind(ITourComposition composition)
        {
        }

        private void MoveImmediately(TourPoint point)
        {
            FreeBinocularCubemapData(dataToFreeBuffer);
            dataToFreeBuffer = null;
            // Releases the set shown before this move. For point A and then point B, loading B
            // moves A into dataToFreeBuffer, and the move to B frees A and shows B.
            binocularMaterialStrategy.ApplyCubemaps(dataBuffer.Left, dataBuffer.Right, point.Rotation);
        }

        public async UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            (Texture2D[] left, Texture2D[] right) textures;
            try
            {
                // Both eyes load at the same time, and a failure in either one drops to the
                // fallback.
                textures = await UniTask.WhenAll(binocularAssetsProvider.GetTexturesForPointLeftEyeAsync(point.Id, cancellationToken),
                    binocularAssetsProvider.GetTexturesForPointRightEyeAsync(point.Id, cancellationToken));
            }
            catch (Exception e)
            {
                Debug.Log(e);
                try
                {
                    // The same provider call runs twice, so each eye gets its own texture array
                    // for the same point.
                    textures = await UniTask.WhenAll(
                        tourAssetsProvider.GetTexturesForPointAsync(point.Id, cancellationToken),
                        tourAssetsProvider.GetTexturesForPointAsync(point.Id, cancellationToken));
                    
                    // Reported only after the fallback load succeeds.
                    noBinocularTextures.OnNext(point.Id);
                }
                catch (Exception ee)
                {
                    Debug.LogError(e);
                    Debug.LogError(ee);
                    // When both loads fail, both errors are logged and the interruption is
                    // aborted, which leaves the existing buffers as they were.
                    throw new InterruptionAbortException($"{nameof(TrueBinocularModule)} :: {nameof(GetInterruption)}");
                }
            }
            
            // Frees the set left from an earlier load, then shifts the current set to
            // dataToFreeBuffer, so that the set still on screen is kept until the move.
            if (dataToFreeBuffer != null)
            {
                FreeBinocularCubemapData(dataToFreeBuffer);
            }
            
            dataToFreeBuffer = dataBuffer;
            dataBuffer = new BinocularCubemapData(textures.left, textures.right);
        }

        private void FreeBinocularCubemapData(BinocularCubemapData data)
        {
            if (data == null) return;

            // Hands both eye arrays back to the binocular provider. The two cubemaps were built
            // here, so they are destroyed directly.
            binocularAssetsProvider.FreeTextures(0, data.LeftEyeArray, data.RightEyeArray);

            UnityEngine.Object.Destroy(data.Left);
            UnityEngine.Object.Destroy(data.Right);
        }

        private class BinocularCubemapData
        {
            public readonly Texture2D[] LeftEyeArray;
            public readonly Texture2D[] RightEyeArray;
            public readonly Cubemap Left;
            public readonly Cubemap Right;

            public BinocularCubemapData(Texture2D[] leftEyeArray, Texture2D[] rightEyeArray)
            {
                this.LeftEyeArray = leftEyeArray;
                this.RightEyeArray = rightEyeArray;
                Left = TextureArrayToCubemap.Execute(LeftEyeArray);
                Right = TextureArrayToCubemap.Execute(RightEyeArray);
            }
        }

        public async UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken)
        {
            // The fade-out is started without being awaited, on the module's own token. The swap
            // happens after the fixed delay, not after the fade ends.
            Tween10(this.Token);
            await UniTask.Delay(TimeSpan.FromSeconds(BinocularModuleConstants.AlphaTransaction01Delay), DelayType.DeltaTime, PlayerLoopTiming.Update, cancellationToken);
            MoveImmediately(point);
            Tween01(this.Token);
        }

        public async UniTask OnMoveToPointImmediately(TourPoint point, CancellationToken cancellationToken = new CancellationToken())
        {
            Tween10Immediately();
            // The first point skips the delay, because nothing is on screen yet. Later points stay
            // hidden for half a teleport before the swap.
            if (!firstPoint)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(TourObjectConstants.TeleportHalfDurationInSec), DelayType.DeltaTime, PlayerLoopTiming.Update, cancellationToken);
            }
            firstPoint = false;
            MoveImmediately(point);
            Tween01Immediately();
        }

        private  async UniTask Tween01(CancellationToken cancellationToken)
        {
            // The boxes are enabled before the fade-in and disabled only after the fade-out, so
            // they stay visible for the whole of each fade.
            boxController.EnableBoxes();
            await Tween.DoInOutCubicFloat(binocularMaterialStrategy.SetAlpha, 0, 1, BinocularModuleConstants.AlphaTransactionDuration, cancellationToken);
        }

        private void Tween01Immediately()
        {
            boxController.EnableBoxes();
            binocularMaterialStrategy.SetAlpha(1);
        }

        public async UniTask Tween10(CancellationToken cancellationToken = new CancellationToken())
        {
            await Tween.DoInOutCubicFloat(binocularMaterialStrategy.SetAlpha, 1, 0, BinocularModuleConstants.AlphaTransactionDuration, cancellationToken);
            boxController.DisableBoxes();
        }
        
        public void Tween10Immediately()
        {
            binocularMaterialStrategy.SetAlpha(0);
            boxController.DisableBoxes();
        }

        public override void Dispose()
        {
            // Both buffers are freed, because either one may still hold cubemaps when the module
            // is disposed.
            FreeBinocularCubemapData(dataToFreeBuffer);
            FreeBinocularCubemapData(dataBuffer);
            boxController.Dispose();
            base.Dispose();
        }
    }
}
