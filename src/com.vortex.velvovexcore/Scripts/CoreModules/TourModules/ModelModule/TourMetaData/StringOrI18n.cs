/*
 * Holds a text given as a plain Value, per-locale Values, or both. GetForLocaleOrDefault prefers
 * the locale entry: with Values {"en":"Hall"}, "en" gives "Hall" and "de" falls back to Value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Core.Utils.TourMetaDataDeserializing {
    public struct StringI18n {
        public string GetForLocaleOrDefault(string locale) {
            if (Values != null && Values.ContainsKey(locale)) {
                return Values[locale];
            }

            return Value;
        }

        public string Value { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }
}
