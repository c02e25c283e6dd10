/*
 * Read-only Json.NET converter for StringI18n and its nullable form. It accepts null, a plain
 * string, or an object mapping locale keys to texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;


namespace Core.Utils.TourMetaDataDeserializing {
    /// <summary>
    /// Строка меты приходит либо просто String, либо объектом локаль -> текст.
    /// Для объекта Value - первый текст, чтобы любая локаль что-то нашла.
    /// </summary>
    [Preserve]
    public class VelvovexStringConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(StringI18n) || objectType == typeof(StringI18n?);
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                // JSON null gives an empty StringI18n for the struct type and null for
                // StringI18n?.
                return objectType == typeof(StringI18n) ? new StringI18n() : (object) null;
            }

            if (reader.TokenType == JsonToken.String) {
                // A plain string fills Value only and leaves Values unset.
                return new StringI18n {Value = (string) reader.Value};
            }

            // Any other token, such as a number or an array, makes JObject.Load throw.
            var values = JObject.Load(reader).ToObject<Dictionary<string, string>>();
            // An empty object gives an empty Values map and a null Value.
            return new StringI18n {Values = values, Value = values.Values.FirstOrDefault()};
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}
