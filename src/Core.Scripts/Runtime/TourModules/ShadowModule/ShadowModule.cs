/*
 * Registers the tour's shadow set with the controller at construction and, as the interruption
 * step for each point, publishes that point's available shadow ids; it finishes synchronously and
 * holds nothing, so Bind and Dispose do nothing.
 */
using System.Threading;
using Core.TourBuilder;
using Core.Utils.TourMetaDataDeserializing;
using Cysharp.Threading.Tasks;

namespace Core.TourModules.ShadowModule
{
    public class ShadowModule : IInterruptorModule
    {
        private readonly IShadowController shadowController;

        public ShadowModule(ShadowInfo shadow, IShadowController shadowController)
        {
            this.shadowController = shadowController;
            shadowController.ChangeShadow(shadow);
        }
        
        public void Bind(ITourComposition composition)
        {
        }

        public void Dispose()
        {
        }

        public UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            shadowController.ChangeAvailableShadows(point.Shadows);
            return UniTask.CompletedTask;
        }
    }
}
