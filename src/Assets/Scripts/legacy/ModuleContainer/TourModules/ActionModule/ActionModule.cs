/*
 * Publishes a tour's action table to the action controller as soon as the module is constructed.
 * Bind and Dispose do nothing, so the actions reach the controller only at construction.
 */
using System.Collections.Generic;
using Core.TourBuilder;
using JetBrains.Annotations;

namespace Core.TourModules.ActionModule
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithInheritors | ImplicitUseTargetFlags.Default)]
    public class ActionModule : IModule 
    {
        private Dictionary<string, Action> actions;
        private IActionController actionController;

        public ActionModule(Dictionary<string, Action> actions, IActionController actionController)
        {
            this.actions = actions;
            this.actionController = actionController;
            // Pushed during construction, so a subscriber that attaches to the controller after
            // this line does not see this table.
            actionController.ChangeAction(actions);
        }

        public void Bind(ITourComposition composition)
        {
            
        }

        public void Dispose()
        {
            
        }
    }
}
