/*
 * Deserializes an overlay's "actions" object into one of two IActionsInOverlay shapes, chosen by
 * the JSON form of its "click" member. A single non-empty string becomes ActionInOverlay, and
 * anything else under "click" becomes ActionsInOverlay. Only reading is implemented.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;


namespace Core.Utils.TourMetaDataDeserializing {
    
    /// <summary>
    /// В оверлее для деселизации действий может прийти либо просто String, как 
    /// СВОЙСТВО, либо [String]. Для этого используем конвертер. 
    /// String - Для привязонной к виджету действия
    /// [String] - Для изменения класера
    /// </summary>
    [Preserve]
    public class ActionsInOverlayConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer) {
            // A JSON null token yields a null actions reference without loading anything.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var actions = JObject.Load(reader);

            // Without a "click" key the whole actions object yields null, even if it has other
            // members.
            if (actions["click"] != null) {
                try {
                    // When click is an array, reading it as a string throws and the catch below
                    // deserializes it as the array form; an empty string also goes to the array
                    // form. Example: {"click":"a"} gives ActionInOverlay, {"click":["a","b"]}
                    // gives ActionsInOverlay whose value is ["a","b"].
                    if (!string.IsNullOrEmpty(actions["click"].Value<string>()))
                        return actions.ToObject<JsonTourMetaData.OverlayJson.ActionInOverlay>(serializer);

                    return actions.ToObject<JsonTourMetaData.OverlayJson.ActionsInOverlay>(serializer);
                }
                catch (Exception) {
                    return actions.ToObject<JsonTourMetaData.OverlayJson.ActionsInOverlay>(serializer);
                }
            }

            return null;
        }

        public override bool CanConvert(Type objectType) {
            // Exact type match only, so the ToObject calls on the concrete classes above do not
            // come back into this converter.
            return objectType == typeof(JsonTourMetaData.OverlayJson.IActionsInOverlay);
        }
    }
}
