/*
 * Passes overlay dictionaries to subscribers through a UniRx Subject. A subscriber only receives
 * dictionaries sent after it subscribed, because Subject keeps no earlier value.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Core.TourModules.OverlayModule
{
    public class OverlayController: IOverlayController
    {
        private Subject<Dictionary<string, Overlay>> subject = new();

        public void ChangeOverlay(Dictionary<string, Overlay> overlays)
        {
            subject.OnNext(overlays);
        }

        public IObservable<Dictionary<string, Overlay>> OverlaysAsObservable()
        {
            return subject;
        }
    }
}
