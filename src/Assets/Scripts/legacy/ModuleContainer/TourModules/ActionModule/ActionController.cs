/*
 * Relays action dictionaries to subscribers through a UniRx Subject: ChangeAction pushes a
 * dictionary, and only subscribers already attached receive it, since a Subject does not replay
 * earlier values.
 */
using System;
using System.Collections.Generic;

using UniRx;

namespace Core.TourModules.ActionModule
{
    public class ActionController : IActionController
    {
        private Subject<Dictionary<string, Action>> subject = new Subject<Dictionary<string, Action>>();

        public IObservable<Dictionary<string, Action>> ActionsAsObservable()
        {
            return subject;
        }
        
        public void ChangeAction(Dictionary<string, Action> actions)
        {
            subject.OnNext(actions);
        }
    }
}
