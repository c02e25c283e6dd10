/*
 * Replaces the current set of named actions and publishes each set through an observable; UnitSize
 * lists the percent and px units.
 */
using System;
using System.Collections.Generic;

namespace Core.TourModules.ActionModule
{
    public interface IActionController
    {
        void ChangeAction(Dictionary<string, Action> actions);

        IObservable<Dictionary<string, Action>> ActionsAsObservable();
    }
    
    public enum UnitSize
    {
        percent,
        px
    }
}
