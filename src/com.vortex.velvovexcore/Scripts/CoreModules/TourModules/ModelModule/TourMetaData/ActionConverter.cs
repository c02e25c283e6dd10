/*
 * Read-only Json.NET converter that picks the concrete action class from the "type" field. It
 * loads the object into a JObject, maps each known type string to its ActionJson subclass, and
 * deserializes with the same serializer. Writing throws.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;


namespace Core.Utils.TourMetaDataDeserializing {
    /// <summary>
    /// Действие десериализуется в наследника ActionJson по полю type.
    /// Неизвестный type - null, его пропускает ActionDeserializer.
    /// </summary>
    [Preserve]
    public class ActionConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            // Matches only the base ActionJson, so deserializing into a subclass below does not
            // re-enter this converter.
            return objectType == typeof(JsonTourMetaData.ActionJson);
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }

            var action = JObject.Load(reader);

            // Matching is exact and case-sensitive: "Goto" is not "goto".
            switch (action["type"]?.Value<string>()) {
                case "goto":
                    return action.ToObject<JsonTourMetaData.ActionGotoJson>(serializer);
                case "popup":
                    return action.ToObject<JsonTourMetaData.ActionPopupJson>(serializer);
                case "sound":
                    return action.ToObject<JsonTourMetaData.ActionSoundJson>(serializer);
                case "video":
                    return action.ToObject<JsonTourMetaData.ActionVideoJson>(serializer);
                case "href":
                    return action.ToObject<JsonTourMetaData.ActionHrefJson>(serializer);
                case "tour":
                    return action.ToObject<JsonTourMetaData.ActionTourJson>(serializer);
                case "toggle_overlay":
                    return action.ToObject<JsonTourMetaData.ActionToggleOverlayJson>(serializer);
                default:
                    // A missing type field lands here too, giving null.
                    return null;
            }
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
