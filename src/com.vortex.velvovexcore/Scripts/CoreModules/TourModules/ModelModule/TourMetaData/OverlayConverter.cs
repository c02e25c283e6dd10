using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;


namespace Core.Utils.TourMetaDataDeserializing {
    [Preserve]
    public class OverlayConverter : JsonConverter {
                
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(JsonTourMetaData.OverlayJson);
        }
        public override object ReadJson(JsonReader reader, Type objectType, 
            object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }
            var type = JObject.Load(reader);

            if (type["type"] != null) {
                string value = type["type"].Value<string>();

                if(value == "polyline")
                    return type.ToObject<JsonTourMetaData.OverlayPolylineJson>(serializer);
                if(value == "polygon")
                    return type.ToObject<JsonTourMetaData.OverlayPolygonJson>(serializer);
                if(value == "ellipse")
                    return type.ToObject<JsonTourMetaData.OverlayEllipseJson>( serializer);
                if (value == "image")
                    return type.ToObject<JsonTourMetaData.OverlayImageJson>(serializer);
                if (value == "text")
                    return type.ToObject<JsonTourMetaData.OverlayTextJson>(serializer);
            }
            
            return null;
        }
        
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
