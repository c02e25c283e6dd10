/*
 * Chooses the concrete OverlayJson subclass for each overlay object from its "type" string, then
 * deserializes the whole object into it so that the typed widget field receives the matching
 * widget class. Only reading is implemented.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;


namespace Core.Utils.TourMetaDataDeserializing {
    [Preserve]
    public class OverlayConverter : JsonConverter {
                
        public override bool CanConvert(Type objectType) {
            // Exact match on the abstract base. The concrete subclasses requested by ToObject fail
            // this test, which keeps those calls from looping back here.
            return objectType == typeof(JsonTourMetaData.OverlayJson);
        }
        public override object ReadJson(JsonReader reader, Type objectType, 
            object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }
            // Loading into a JObject lets "type" be inspected before the target class is chosen,
            // wherever it appears among the keys.
            var overlay = JObject.Load(reader);

            if (overlay["type"] != null) {
                // Comparison is exact and case-sensitive, so "Polyline" or an unknown kind skips
                // every branch.
                string type = overlay["type"].Value<string>();

                if(type == "polyline")
                    return overlay.ToObject<JsonTourMetaData.OverlayPolylineJson>(serializer);
                if(type == "polygon")
                    return overlay.ToObject<JsonTourMetaData.OverlayPolygonJson>(serializer);
                if(type == "ellipse")
                    return overlay.ToObject<JsonTourMetaData.OverlayEllipseJson>( serializer);
                if (type == "image")
                    return overlay.ToObject<JsonTourMetaData.OverlayImageJson>(serializer);
                if (type == "text")
                    return overlay.ToObject<JsonTourMetaData.OverlayTextJson>(serializer);
            }
            
            // A missing or unrecognised type produces null rather than an exception, so the
            // overlays dictionary can hold null values.
            return null;
        }
        
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
