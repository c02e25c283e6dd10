/*
 * Assembles a tour object in a fixed order: point controller, then the regular module at the start
 * point, then the model module, whose mesh is built asynchronously. After the caller's composition
 * callback adds its own parts, the tour is bound and started at the given start point.
 * Cancellation is checked between stages and once after starting. Any exception, cancellation
 * included, disposes the partly built tour and is rethrown.
 */
using System;
using System.Threading;
using Core.Utils.TourMetaDataDeserializing;
using Core.TourModules.RegularModule;
using Core.TourModules.ModelModule;

using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace Core.TourBuilder
{
    public static class TourBuilder
    {
        public static async UniTask<ITourObject> Build(ITourDetailsProvider details, ITourAssetsProvider assets, ITourEnvironment env, Action<ITourComposition> composition, CancellationToken token, IStartPoint startPoint)
        {
            TourObject tour = null;
            try
            {
                tour = new TourObject(env);
         
                var pointController = new TourPointController(details.Points, details.StartPointId);
                tour.PointController = pointController;
                
                // The regular module receives the start point's value at construction, so the
                // point controller has to exist first.
                var regularModule = new RegularModule(assets, env, pointController.CurrentPoint.Value, details.InitialRotation);
                tour.AddModule(regularModule);

                if (token.IsCancellationRequested)
                    token.ThrowIfCancellationRequested();

                var modelModule = new ModelModule(env.CreateGameObject("TourMesh"), assets);
                await modelModule.BuildModel(token);
                
                if (token.IsCancellationRequested)
                    token.ThrowIfCancellationRequested();
                
                tour.AddModule(modelModule);

                // Called before Bind and Run, so the caller's additions are in place when the tour
                // is bound and started.
                composition.Invoke(tour);

                tour.Bind();

                tour.Run(startPoint);

                if (token.IsCancellationRequested)
                    token.ThrowIfCancellationRequested();

                return tour;
            }
            catch (Exception e)
            {
                Debug.Log($"Что-то плохое произошло при сборке тура: {e}");
                tour?.Dispose();
                throw e;
            }
        }
    }
}
