/*
 * Replaces the named overlay set and publishes each set through an observable.
 */
using System;
using System.Collections.Generic;

namespace Core.TourModules.OverlayModule
{
    public interface IOverlayController
    {
        void ChangeOverlay(Dictionary<string, Overlay> overlays);

        IObservable<Dictionary<string, Overlay>> OverlaysAsObservable();
    }
}
