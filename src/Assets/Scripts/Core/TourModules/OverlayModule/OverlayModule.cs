/*
 * Holds the overlays of a tour and publishes them to the overlay controller as soon as it is
 * constructed. Only subscribers already attached at that moment receive them, and Bind and Dispose
 * do nothing.
 */
using System.Collections.Generic;
using Core.TourBuilder;

namespace Core.TourModules.OverlayModule
{
    public class OverlayModule : IModule
    {
        private readonly Dictionary<string, Overlay> overlays;
        private readonly IOverlayController overlayController;

        public OverlayModule(Dictionary<string, Overlay> overlays, IOverlayController overlayController)
        {
            this.overlays = overlays;
            this.overlayController = overlayController;
            overlayController.ChangeOverlay(overlays);
        }
        public void Bind(ITourComposition composition)
        {
        }

        public void Dispose()
        {
        }
    }
}
