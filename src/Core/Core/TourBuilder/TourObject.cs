/*
 * Holds the tour's ordered module list and turns input streams into moves between tour points.
 * After modules are added, Bind lets each module bind in list order, gives RegularModule a way to
 * cancel the current move, and subscribes the input subjects; Run makes the first move. Every move
 * goes through MoveTo. MoveTo cancels the previous move, awaits interruptor modules one by one,
 * then sets the current point and runs all move handlers together. Failures come out as skip or
 * error events, not exceptions. Dispose cancels the move, drops subscriptions, disposes modules
 * and destroys what the environment created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.TourModules;
using Core.TourModules.RegularModule;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Core.TourBuilder
{
    public class TourObject : ITourObject, ITourComposition
    {
        private readonly ITourEnvironment env;
        private readonly List<IModule> modules = new List<IModule>();
        private readonly CompositeDisposable inputs = new CompositeDisposable();
        private readonly Subject<Exception> errors = new Subject<Exception>();
        private readonly Subject<TourPoint> skipped = new Subject<TourPoint>();
        private readonly ReactiveProperty<bool> processing = new ReactiveProperty<bool>();
        /// <summary>
        /// Replaced on every move. Comparing tokens tells a finishing move whether it is still the
        /// latest.
        /// </summary>
        private CancellationTokenSource moveCancellation = new CancellationTokenSource();

        public TourObject(ITourEnvironment env)
        {
            this.env = env;
            RealSpectator = env.CreateGameObject("RealSpectator").AddComponent<RealSpectator>();
        }

        public IObservable<Exception> ErrorObservable => errors;
        public IObservable<TourPoint> SkipTransactionObservable => skipped;
        public IObservable<bool> Processing => processing;

        public TourPointController PointController { get; set; }
        public ISubject<IndirectPoint> RawPoint2D { get; } = new Subject<IndirectPoint>();
        public ISubject<Vector3> RawPoint { get; } = new Subject<Vector3>();
        public ISubject<Vector3> RawPointImmediately { get; } = new Subject<Vector3>();
        public ISubject<TourPoint> TourPointImmediately { get; } = new Subject<TourPoint>();
        public ISubject<Vector3> MoveTowards { get; } = new Subject<Vector3>();
        public ISubject<TargetPoint> TargetPoint { get; } = new Subject<TargetPoint>();

        /// <summary>
        /// PointController must be set before this is read, before the Bind subscriptions fire, and
        /// before Run.
        /// </summary>
        public TourPoint CurrentTourPoint => PointController.CurrentPoint.Value;
        public RealSpectator RealSpectator { get; }

        /// <summary>
        /// Looked up on each use. Without a RegularModule, Bind, Run and every Move throw
        /// NullReferenceException.
        /// </summary>
        private RegularModule Regular => GetModule<RegularModule>();

        public T AddModule<T>(T instance) where T : IModule
        {
            modules.Add(instance);
            return instance;
        }

        /// <summary>
        /// Position matters: Bind and the interruption chain follow list order.
        /// </summary>
        public T InsertModule<T>(T instance, int index) where T : IModule
        {
            modules.Insert(index, instance);
            return instance;
        }

        /// <summary>
        /// Gives the first module assignable to T, or default when there is none.
        /// </summary>
        public T GetModule<T>() where T : IModule => modules.OfType<T>().FirstOrDefault();

        public bool TryGetModule<T>(out T val) where T : IModule
        {
            val = GetModule<T>();
            return val != null;
        }

        public void Bind()
        {
            foreach (IModule module in modules)
            {
                module.Bind(this);
            }

            Regular.cancelMove = () => moveCancellation.Cancel();

            RawPoint.Subscribe(position => Move(PointController.FindNearestPoint(position, checkPassways: true))).AddTo(inputs);
            // Immediate jumps search from the spectator's current position and never animate.
            RawPointImmediately.Subscribe(position =>
                MoveTo(PointController.FindNearestPoint(position, RealSpectator.transform.position), false)).AddTo(inputs);
            RawPoint2D.Subscribe(point => Move(PointController.FindNearestIndirectPoint(point.position, point.floorId))).AddTo(inputs);
            MoveTowards.Subscribe(direction =>
            {
                TourPoint point = PointController.FindNearestAlongTheVector(direction);
                // Does nothing when the nearest point along the direction is the current one.
                if (point.Id != CurrentTourPoint.Id)
                {
                    _ = Move(point);
                }
            }).AddTo(inputs);
            TourPointImmediately.Subscribe(point => MoveTo(point, false)).AddTo(inputs);
            TargetPoint.Subscribe(MoveToTarget).AddTo(inputs);
        }

        public void Run(IStartPoint startPoint)
        {
            // Any start point other than StartPointKeepPosition must be a SkyboxPoint, or the cast
            // throws InvalidCastException.
            TourPoint point = startPoint is StartPointKeepPosition keepPosition
                ? PointController.FindNearestPoint(keepPosition.position, checkPassways: false)
                : PointController.FindPoint(((SkyboxPoint)startPoint).skybox);
            // Not awaited: the spectator rotation is set right after the move starts, while
            // interruptions may still be pending.
            _ = MoveTo(point, false);
            Regular.SetRotationSpectator(startPoint.rotation);
        }

        private UniTask<bool> Move(TourPoint point) => MoveTo(point, Regular.NeedMoveSmoothly(point));

        private async void MoveToTarget(TargetPoint target)
        {
            // Rotates only if the move completed. A missing time means a duration of 0.
            if (await Move(target.tourPoint) && target.rotation.HasValue)
            {
                Regular.SmoothRotateSpectator.OnNext((target.rotation.Value, target.time ?? 0f));
            }
        }

        // Переход: отмена текущего, прерывания модулей по порядку, затем событие перехода для всех модулей сразу
        private async UniTask<bool> MoveTo(TourPoint point, bool smoothly)
        {
            // Cancelling first makes an earlier MoveTo stop at its next await or check, so the
            // newest request wins.
            moveCancellation.Cancel();
            moveCancellation = new CancellationTokenSource();
            CancellationToken token = moveCancellation.Token;
            processing.Value = true;
            try
            {
                // ToArray snapshots the modules. Interruptors run one after another, and any of
                // them can throw to stop the move.
                foreach (IInterruptorModule interruptor in modules.OfType<IInterruptorModule>().ToArray())
                {
                    await interruptor.GetInterruption(point, token);
                }

                // Checked again because a newer move may have started during the last
                // interruptor's await without it throwing.
                token.ThrowIfCancellationRequested();
                // Set before the handlers run, so they and subscribers already see the target
                // point.
                PointController.CurrentPoint.Value = point;
                // Smooth or immediate handlers start together. WhenAll waits for all of them and
                // rethrows a failure.
                await UniTask.WhenAll(modules.OfType<IMoveToPointModule>()
                                             .Select(module => smoothly
                                                         ? module.OnMoveToPoint(point, token)
                                                         : module.OnMoveToPointImmediately(point, token))
                                             .ToArray());
                return true;
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
            catch (InterruptionAbortException e)
            {
                // A superseded move never reaches here: the filtered catch above swallows any
                // exception once its token is cancelled.
                Debug.Log($"Переход к точке {point.Id} пропущен: {e.InnerException?.Message ?? e.Message}");
                skipped.OnNext(point);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Other failures are published, not rethrown, and the caller just gets false.
                errors.OnNext(e);
            }
            finally
            {
                // Only the latest move clears processing. A superseded move leaves it true for the
                // move that replaced it.
                if (moveCancellation.Token == token)
                {
                    processing.Value = false;
                }
            }

            return false;
        }

        public void Dispose()
        {
            // Cancelling first signals the running move to stop before its modules are disposed.
            moveCancellation.Cancel();
            inputs.Dispose();
            foreach (IModule module in modules)
            {
                module.Dispose();
            }

            env.DestroyEverythingCreated();
        }
    }
}
