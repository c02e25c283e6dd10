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

            var list = new Dictionary<string, Action>();
            foreach (var (key, value) in actions)
            {
                if (value is null) continue;

                var result = Action.CreateAction(value, baseUri, tourId, title);
                if (result is null) continue;
                
                list.Add(key, result);
            }

            return list;
        }
    }
}
