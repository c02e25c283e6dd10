/*
 * Converts a dictionary of overlay JSON records into Overlay objects under the same keys. Null
 * input returns null rather than an empty dictionary, and every entry is converted against the
 * same baseUri.
 */
using System;
using System.Collections.Generic;
using Core.Utils.TourMetaDataDeserializing;

namespace Core.TourModules.OverlayModule
{
    public static class OverlayDeserializer
    {
        public static Dictionary<string, Overlay> Deserialize(Dictionary<string, JsonTourMetaData.OverlayJson> overlays, Uri baseUri)
        {
            if (overlays == null)
                return null;

            Dictionary<string, Overlay> result = new();

            foreach (var pair in overlays)
                result.Add(pair.Key, new Overlay(pair.Value, baseUri));

            return result;
        }
    }
}
