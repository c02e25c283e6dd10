/*
 * Builds the runtime action table from the deserialized JSON map. A null map gives null, and
 * entries whose value is null or whose type CreateAction does not handle are left out, so the
 * result can have fewer keys than the input.
 */
using System;
using System.Collections.Generic;
using Core.Utils.TourMetaDataDeserializing;

namespace Core.TourModules.ActionModule
{
    public static class ActionDeserializer
    {
        public static Dictionary<string, Action> Deserialize(
            Dictionary<string, JsonTourMetaData.ActionJson> actions, 
            Uri baseUri, int tourId, string title)
        {
            if (actions is null) return null;

            var result = new Dictionary<string, Action>();
            foreach (var (key, value) in actions)
            {
                if (value is null) continue;

                var action = Action.CreateAction(value, baseUri, tourId, title);
                if (action is null) continue;
                
                // Keys come from a dictionary, so Add cannot meet a duplicate here.
                result.Add(key, action);
            }

            return result;
        }
    }
}
