/*
 * Moves a simulated spectator between tour points and crossfades the cubemap materials it shares
 * with the model. GetInterruption preloads the target point's textures into texturesBuffer, and a
 * following OnMoveToPoint or OnMoveToPointImmediately hands that buffer to matStrategy, so the
 * preload has to finish before the move. NeedMoveSmoothly tells callers which of the two moves
 * fits by comparing the distance from the last point with TeleportationDistance. Bind shares the
 * strategy's materials with the composition's ModelModule and attaches the composition's
 * RealSpectator to this spectator's transform. The movement property and moveSmoothlySubject
 * report progress, and moveToken keeps the token of the latest call.
 */
using System;
using System.Threading;
using Core.TourBuilder;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Core.TourModules.RegularModule
{
    public class RegularModule : IDisposable, IInterruptorModule, IMoveToPointModule
    {
        public delegate void CancelMoveDelegate();

        public readonly RegularModuleMaterialStrategy matStrategy;
        /// <summary>
        /// Assigned from outside and run by CancelAll; when it is null, CancelAll does nothing.
        /// </summary>
        public CancelMoveDelegate cancelMove;
        public struct FadeRequest
        {
            public bool IsFadeIn;
            public float Duration;
        }
        /// <summary>
        /// Starts as a no-op handler, so Invoke needs no null check; a teleport raises a fade-in
        /// before the jump and a fade-out after it.
        /// </summary>
        public event Action<FadeRequest> FadeRequestEvent = (_) => { };

        private readonly ITourAssetsProvider assets;
        public SimpleRegularSpectator Spectator { get; }

        private readonly Subject<bool> moveSmoothlySubject = new Subject<bool>();
        /// <summary>
        /// Values pushed here go to Spectator.Rotate through the subscription made in the
        /// constructor.
        /// </summary>
        public ISubject<Vector2> RotateSpectator = new Subject<Vector2>();
        /// <summary>
        /// Each (rotation, seconds) pair goes to Spectator.SmoothRotate; zero seconds snaps at
        /// once.
        /// </summary>
        public ISubject<(Quaternion, float)> SmoothRotateSpectator = new Subject<(Quaternion, float)>();

        /// <summary>
        /// Any exception from the delegate is written to the console and then rethrown to the
        /// caller.
        /// </summary>
        public void CancelAll()
        {
            try
            {
                Debug.Log($"cancelMove = {cancelMove}");
                cancelMove?.Invoke();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public void FreeCurrentTexturesBuffer()
        {
            // Gives the preloaded textures back to the asset provider; texturesBuffer still refers
            // to the same array afterwards.
            assets.FreeTextures(0, texturesBuffer);
        }


        /// <summary>
        /// Must be set before OnMoveToPoint, which invokes it without a null check; for example d
        /// =&gt; d / 2 gives 3 seconds for a 6-unit move.
        /// </summary>
        public Func<float, float> MoveDurationFromDistanceInSec { private get; set; }

        /// <summary>
        /// True while a move runs and set back to false only when the move completes, so a
        /// cancelled move leaves it true until a later move finishes.
        /// </summary>
        private readonly ReactiveProperty<bool> movement = new ReactiveProperty<bool>();
        /// <summary>
        /// Makes the first teleport skip the fade-in and the delay, so the opening point appears at
        /// once.
        /// </summary>
        private bool firstPoint = true;

public IObservable<bool> MoveSmoothlyAsObservable() => moveSmoothlySubject;

        public RegularModule(ITourAssetsProvider assets, ITourEnvironment tourEnvironment, TourPoint startPoint, Quaternion startRotation)
        {
            this.assets = assets;
            matStrategy = new RegularModuleMaterialStrategy();
            // When the strategy drops an old cubemap state, its textures go back to the asset
            // provider.
            matStrategy.FreeTextures += (texs) => assets.FreeTextures(0, texs);

            var spectatorGO = tourEnvironment.CreateGameObject("RegularSpectator");
            Spectator = spectatorGO.AddComponent<SimpleRegularSpectator>();
            Spectator.Set(startPoint.Position, startRotation);

            RotateSpectator.Subscribe(Spectator.Rotate);
            SmoothRotateSpectator.Subscribe(value => Spectator.SmoothRotate(value.Item1, value.Item2));
        }

        /// <summary>
        /// Each emission first checks the token of the latest call; if that token is cancelled,
        /// subscribers get OperationCanceledException as an error. Before any call moveToken is
        /// null and nothing is checked.
        /// </summary>
        public IObservable<bool> MovementStatusObservable => movement.Do(_ => moveToken?.ThrowIfCancellationRequested());

        public void AttachToSpectator(Transform attachable)
        {
            Spectator.Attach(attachable);
        }

        public void Bind(ITourComposition composition)
        {
            // Needs a ModelModule in the composition; the regular material and the culling-off
            // copy for fakes are both handed to its material controller.
            ShareMaterialsFromStrategyWithRenderers(composition.GetModule<Core.TourModules.ModelModule.ModelModule>());
            var spectator = composition.RealSpectator;
            spectator.AttachMeTo(Spectator.transform);
        }

        private void ShareMaterialsFromStrategyWithRenderers(Core.TourModules.ModelModule.ModelModule modelModule)
        {
            modelModule.MaterialController.AttachSharedMaterial(matStrategy.RegularMaterial);
            modelModule.MaterialController.AttachFakeSharedMaterial(matStrategy.RegularMaterialForFakes);
        }

        /// <summary>
        /// Defaults to 0, and then NeedMoveSmoothly is never true because a distance is never below
        /// zero.
        /// </summary>
        public float TeleportationDistance;
        /// <summary>
        /// Starts at Vector3.zero, so the first distance is measured from the world origin.
        /// </summary>
        private Vector3 prevPointPosition;

        /// <summary>
        /// With TeleportationDistance 5, a point 3 units away gives true and one 7 units away gives
        /// false.
        /// </summary>
        public bool NeedMoveSmoothly(TourPoint point) => (point.Position - prevPointPosition).magnitude < TeleportationDistance;

        public async UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken)
        {
            moveToken = cancellationToken;
            cancellationToken.ThrowIfCancellationRequested();
            movement.Value = true;
            var distance = (point.Position - prevPointPosition).magnitude;
            Debug.Log($"Дистанция от предыдущей точки {distance}");

            // Updated before the move runs, so a cancelled move still counts this point as the
            // previous one.
            prevPointPosition = point.Position;
            cancellationToken.ThrowIfCancellationRequested();

            var duration = MoveDurationFromDistanceInSec.Invoke(distance);
            cancellationToken.ThrowIfCancellationRequested();

            Debug.Log($"c token : {cancellationToken.IsCancellationRequested}");
            await MoveSmoothly(point, duration, cancellationToken);
            Debug.Log($"c token : {cancellationToken.IsCancellationRequested}");


            cancellationToken.ThrowIfCancellationRequested();
            movement.Value = false;
        }

        /// <summary>
        /// Teleport: fade in, wait half the teleport time, jump, then fade out. If cancellation
        /// hits during the wait, a fade-out is raised before the exception is rethrown, so the
        /// requested fade is reversed.
        /// </summary>
        public async UniTask OnMoveToPointImmediately(TourPoint point, CancellationToken cancellationToken = default)
        {
            moveToken = cancellationToken;
            cancellationToken.ThrowIfCancellationRequested();
            movement.Value = true;
            if (firstPoint)
            {
                firstPoint = false;
            }
            else
            {
                FadeRequestEvent.Invoke(new FadeRequest { IsFadeIn = true, Duration = TourObjectConstants.TeleportHalfDurationInSec });
                try
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(TourObjectConstants.TeleportHalfDurationInSec), false, PlayerLoopTiming.Update, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    FadeRequestEvent.Invoke(new FadeRequest { IsFadeIn = false, Duration = TourObjectConstants.TeleportHalfDurationInSec });
                    throw;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            MoveImmediately(point);
            prevPointPosition = point.Position;
            cancellationToken.ThrowIfCancellationRequested();
            movement.Value = false;
            cancellationToken.ThrowIfCancellationRequested();
            FadeRequestEvent.Invoke(new FadeRequest { IsFadeIn = false, Duration = TourObjectConstants.TeleportHalfDurationInSec });
        }

        /// <summary>
        /// Announces the start, puts the preloaded textures on the materials, then runs the
        /// spectator move and the material blend together for the same duration before announcing
        /// the end. The spectator move is not given the token; only the blend is.
        /// </summary>
        private async UniTask MoveSmoothly(TourPoint point, float moveDurationInSec, CancellationToken cancellationToken)
        {
            moveToken = cancellationToken;
            cancellationToken.ThrowIfCancellationRequested();
                moveSmoothlySubject.OnNext(true);
                cancellationToken.ThrowIfCancellationRequested();
                matStrategy.ApplyCubemap(texturesBuffer, point.Position, point.Rotation);
                cancellationToken.ThrowIfCancellationRequested();
                await UniTask.WhenAll(Spectator.MoveSmoothlyTo(point.Position, moveDurationInSec), matStrategy.Tween01(moveDurationInSec, cancellationToken));

                cancellationToken.ThrowIfCancellationRequested();
                moveSmoothlySubject.OnNext(false);
        }

        /// <summary>
        /// Applies the new cubemap and sets the blend fraction to 1 at once instead of tweening it.
        /// </summary>
        private void MoveImmediately(TourPoint point)
        {
                matStrategy.ApplyCubemap(texturesBuffer, point.Position, point.Rotation);
                Spectator.transform.position = point.Position;
                matStrategy.Tween01Immediately();
        }

        public Quaternion ResetRightAxisLocalRotation()
        {
            return Spectator.LayOnHorizontalPlane();
        }

        public Quaternion SetRightAxisLocalRotation(Quaternion rotation)
        {
            return Spectator.LayOnHorizontalPlane(rotation);
        }

        public void SetRotationSpectator(Quaternion rotation)
        {
            Spectator.Set(rotation);
        }

        /// <summary>
        /// Keeps only the y and w components and renormalises them, which leaves the rotation about
        /// the vertical axis alone. Example: (0.5, 0.5, 0.5, 0.5) gives denominator 0.707 and
        /// result (0, 0.707, 0, 0.707), 90° about Y. If y and w are both zero the division gives
        /// NaN components.
        /// </summary>
        public static Quaternion ResetRightAxis(Quaternion rotation)
        {
            var denominator = Mathf.Sqrt(rotation.y * rotation.y + rotation.w * rotation.w);
            return new Quaternion(0f, rotation.y / denominator, 0f, rotation.w / denominator);
        }

        private Texture2D[] texturesBuffer;
        /// <summary>
        /// Token from the latest GetInterruption or move call; MovementStatusObservable reads it.
        /// </summary>
        private CancellationToken? moveToken = null;
        /// <summary>
        /// Loads the textures for point.Id into texturesBuffer. Any failure, cancellation included,
        /// is rethrown as InterruptionAbortException that carries this module's name and the
        /// original exception.
        /// </summary>
        public async UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            moveToken = cancellationToken;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                texturesBuffer = await assets.GetTexturesForPointAsync(point.Id, cancellationToken);
            }
            catch (Exception e)
            {
                throw new InterruptionAbortException(nameof(RegularModule), e);
            }
        }

        public void Dispose()
        {
            // The strategy frees both cubemap states' textures and destroys its two materials.
            matStrategy.Dispose();
        }
    }
}
