using System;
using System.Threading;
using Core.TourBuilder;
using Cysharp.Threading.Tasks;
using Core.TourModules.ModelModule;
using Core.TourModules.RegularModule;
using UnityEngine;
using UniRx;

namespace Core.TourModules.DollhouseModule
{
    public class DollhouseModule : BaseDisposableModule, IInterruptorModule, IMoveToPointModule
    {
        /// <summary>
        /// Waits 200 ms after asset loading ends, before the animation starts.
        /// </summary>
        private const int DelayBeforeTweenInMs = 200; 
        
        public enum DollhouseModuleTransactionState {
            ToDollhouseBegin,
            ToDollhouseEnd,
            ToRegularBegin,
            ToRegularEnd,
        }
       
        private readonly        SimpleDollhouseSpectator spectator;
        private                 IDollhouseMaterialStrategy       strategy;
        private                 Texture2D[]              textures;
        private                 RegularModule.RegularModule      regularModule;
        private readonly        IDollhouseModuleAssetsProvider   assets;

        /// <summary>
        /// This is assigned in Bind, so ToRegular before Bind throws NullReferenceException.
        /// </summary>
        public Action                                    toRegular;

        private readonly ReactiveProperty<DollhouseModuleTransactionState> transactionState =
            new ReactiveProperty<DollhouseModuleTransactionState>(DollhouseModuleTransactionState.ToRegularEnd);
        
        private ModelModule.ModelModule                           model;
        public RealSpectator                             realSpectator;
        public bool                                      IsInDollhouse => transactionState.Value == DollhouseModuleTransactionState.ToDollhouseEnd;
        /// <summary>
        /// Set true just before the strategy loads assets and false once loading returns.
        /// </summary>
        public readonly ReactiveProperty<bool>           PullingAssets = new ReactiveProperty<bool>();

        public IReadOnlyReactiveProperty<DollhouseModuleTransactionState> TransactionState => transactionState;
        public IObservable<bool> IsInDollhouseAsObservable => transactionState.Select(value => value == DollhouseModuleTransactionState.ToDollhouseEnd);

        /// <summary>
        /// Rotate and Pan inputs are dropped unless the view is fully in the dollhouse. Zoom is
        /// always forwarded.
        /// </summary>
        public ISubject<Vector2> RotateSpectator = new Subject<Vector2>();
        public ISubject<Vector2> Pan = new Subject<Vector2>();
        public ISubject<float> Zoom = new Subject<float>();
        
        /// <summary>
        /// The orbit sphere comes from the bounds. A fieldOfView of 0 or less throws, but only
        /// after the spectator object has been created.
        /// </summary>
        public DollhouseModule(float fieldOfView, Aabb boundaries, IDollhouseModuleAssetsProvider assets, ITourEnvironment env)
        {
            this.assets = assets;
            
            spectator = env.CreateGameObject("DollhouseSpectator").AddComponent<SimpleDollhouseSpectator>();

            spectator.SphereCenter = boundaries.GetCenterOfCircumscribedSphere();
            spectator.SphereRadius = boundaries.GetRadiusOfCircumscribedSphere();
            if (fieldOfView <= 0)
            {
                throw new ArgumentException("fieldOfView cannot be less or equal to 0");
            }
            
            spectator.FieldOfView = fieldOfView;
            spectator.TransactionDuration = DollhouseModuleConstants.TransactionDuration;
        }
        
        /// <summary>
        /// Each subscription is added to compositeDisposable, so base disposal ends it.
        /// </summary>
        public void Bind(ITourComposition composition)
        {
            RotateSpectator
                    .Where(vector2 => IsInDollhouse)
                    .Subscribe(spectator.RotateAroundOrigin)
                    .AddTo(compositeDisposable);
            
            Pan
                    .Where(vector2 => IsInDollhouse)
                    .Subscribe(spectator.Pan)
                    .AddTo(compositeDisposable);

            Zoom
                    .Subscribe(spectator.Zoom)
                    .AddTo(compositeDisposable);
            
            model = composition.GetModule<ModelModule.ModelModule>();
            regularModule = composition.GetModule<RegularModule.RegularModule>();

            realSpectator = composition.RealSpectator; 

            {
                // The composition must also implement ITourObject, or this cast throws
                // InvalidCastException.
                ITourObject tour = (ITourObject)composition;
                //на случай если тур будет пересобран

                toRegular = () =>
                            {
                                // The current point is read when the action runs, not when Bind
                                // runs.
                                tour.RawPoint.OnNext(tour.CurrentTourPoint.Position);
                            };
            }
        }

        public async UniTask ToDollhouse()
        {
            try
            {
                regularModule.CancelAll();
                Debug.Log($"1 {strategy}");
                Token.ThrowIfCancellationRequested();
                Debug.Log("3");

                regularModule.CancelAll();
                
                // Entry proceeds only from ToRegularEnd. A call in any other state returns without
                // doing anything.
                if (transactionState.Value != DollhouseModuleTransactionState.ToRegularEnd)
                {
                    return;
                }

                strategy = new DollhouseMaterialStrategyForBatchedMeshes(model.MaterialController, assets);
                strategy.EnableMaterial();
                Debug.Log("2");

                transactionState.Value = DollhouseModuleTransactionState.ToDollhouseBegin;


                Debug.Log("4");

                PullingAssets.Value = true;
                // PullAssets returns early without loading if Token is already cancelled.
                await strategy.PullAssets(Token);

                regularModule.CancelAll();

                PullingAssets.Value = false;


                await UniTask.Delay(TimeSpan.FromMilliseconds(DelayBeforeTweenInMs), cancellationToken: Token);
                await AnimateToDollhouse(Token);
                
                transactionState.Value = DollhouseModuleTransactionState.ToDollhouseEnd;

                regularModule.CancelAll();

                Token.ThrowIfCancellationRequested();

                // Once the dollhouse is shown, the regular module's texture buffer is released.
                regularModule.FreeCurrentTexturesBuffer();
            }
            catch (OperationCanceledException _)
            {
                //здесь обрабатывается билдер, вдруг надо обработать исключение кодом где запускается операция перехода
                Debug.Log("Dollhouse operation cancelled");
            }
        }

        /// <summary>
        /// This does not animate anything. It only republishes the current point's position on the
        /// tour's RawPoint stream.
        /// </summary>
        public async UniTask ToRegular()
        {
            toRegular();
        }

        /// <summary>
        /// Returns at once unless the view is fully in the dollhouse. The module's own Token, not
        /// the parameter, governs cancellation here.
        /// </summary>
        public async UniTask OnMoveToPoint(TourPoint point, CancellationToken cancellationToken)
        {
            if (!IsInDollhouse)
            {
                Debug.Log("doll закончил");
                return;
            }

            transactionState.Value = DollhouseModuleTransactionState.ToRegularBegin;

            try
            {
                // The camera flight and the overlay fade-out run together, and the fade-out starts
                // after its own 1.05 s delay.
                await UniTask.WhenAll(
                        AnimateToRegular(point, Token),
                        strategy.Tween10(Token)
                );
            }
            catch (OperationCanceledException)
            {
                Debug.Log("doll закончил");
                //здесь обрабатывается билдер, вдруг надо обработать исключение кодом где запускается операция перехода
                return;
            }

            // The state reaches ToRegularEnd only after both tasks have finished without
            // cancellation.
            transactionState.Value = DollhouseModuleTransactionState.ToRegularEnd;

            FreeCurrentTextureBuffer();
            Debug.Log("doll закончил");
        }

        /// <summary>
        /// There is no instant path. This delegates to the animated OnMoveToPoint.
        /// </summary>
        public async UniTask OnMoveToPointImmediately(TourPoint point, CancellationToken cancellationToken = default)
        {
            await OnMoveToPoint(point, cancellationToken);
        }

        public void FreeCurrentTextureBuffer()
        {
            if (textures == null)
            {
                return;
            }

            foreach (Texture2D texture in textures)
            {
                assets.FreeTexture(texture);
            }

            Debug.Log("DollhouseModule textures were released");
            textures = null;
        }

        /// <summary>
        /// Cancelling first stops any running transition before the subscriptions are disposed and
        /// the assets are freed.
        /// </summary>
        public override void Dispose()
        {
            cancellationTokenSource.Cancel();
            base.Dispose();
            FreeCurrentTextureBuffer();
            strategy?.FreeAssets();
        }

        /// <summary>
        /// Hides the fakes and snaps the dollhouse spectator to the real spectator's pose.
        /// Reparenting the real spectator makes it follow the flight while the overlay fades in.
        /// </summary>
        private async UniTask AnimateToDollhouse(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            model.MaterialController.DisableFakes();

            spectator.Set(realSpectator.transform.position, realSpectator.transform.rotation);
            realSpectator.AttachMeTo(spectator.transform);
            await UniTask.WhenAll(
                    strategy.Tween01(cancellationToken),
                    spectator.MoveSmoothlyToDollhouse()
            );
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// The token is checked again after the flight, so a cancelled return neither changes the
        /// regular spectator's rotation nor re-attaches the real spectator.
        /// </summary>
        private async UniTask AnimateToRegular(TourPoint point, CancellationToken cancellationToken)
        {
            
           
            
            cancellationToken.ThrowIfCancellationRequested();

            spectator.RegularPosition = point.Position;
            await spectator.MoveSmoothlyToRegular();
            cancellationToken.ThrowIfCancellationRequested();
            // The regular spectator keeps its own position and takes the dollhouse spectator's
            // final rotation, so the view direction carries over.
            regularModule.Spectator.Set(regularModule.Spectator.Position, spectator.Rotation);
            realSpectator.AttachMeTo(regularModule.Spectator.transform);
            
        }

        /// <summary>
        /// Only the two Begin states count as being in transition.
        /// </summary>
        private bool IsInTransition => transactionState.Value == DollhouseModuleTransactionState.ToRegularBegin ||
                                       transactionState.Value == DollhouseModuleTransactionState.ToDollhouseBegin;

        public async UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            if (!IsInTransition)
            {
                return;
            }
            
            throw new InterruptionAbortException("DollhouseModule IsInTransaction");
        }
    }
}
