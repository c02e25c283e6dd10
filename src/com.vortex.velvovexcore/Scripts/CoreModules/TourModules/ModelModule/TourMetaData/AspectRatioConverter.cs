/*
 * Turns the bar's aspect_ratio JSON value, which may be a number, a boolean, null or another
 * token, into an AspectRatio object rather than a null reference. CanWrite is false, so only
 * reading is supported.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Scripting;


namespace Core.Utils.TourMetaDataDeserializing {
    [Preserve]
    public class AspectRatioConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(JsonTourMetaData.OverlayJson.AspectRatio);
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer) {
            // A null token still yields an object with HasValue false, so consumers of
            // Bar.aspect_ratio need no null check for this case.
            if (reader.TokenType == JsonToken.Null) {
                return new JsonTourMetaData.OverlayJson.AspectRatio(false);
            }

            if (reader.TokenType == JsonToken.Integer) {
                return new JsonTourMetaData.OverlayJson.AspectRatio(serializer.Deserialize<int>(reader));
            }

            if (reader.TokenType == JsonToken.Float) {
                return new JsonTourMetaData.OverlayJson.AspectRatio(serializer.Deserialize<float>(reader));
            }

            if (reader.TokenType == JsonToken.Boolean) {
                // true becomes HasValue with Value 1; false leaves HasValue false and Value 0 (see
                // the bool constructor).
                return new JsonTourMetaData.OverlayJson.AspectRatio((bool)reader.Value);
            }

            // Any other token kind, such as a string, is treated as no ratio.
            return new JsonTourMetaData.OverlayJson.AspectRatio(false);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
