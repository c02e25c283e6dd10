/*
 * Extension methods that convert raw audio JSON entries into TourAudio and TourAudioOptions,
 * resolving each url against a base Uri supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Core.Utils.TourMetaDataDeserializing {
    public static class AudioDeserializer {
        public static TourAudio ToTourAudio(this JsonTourMetaData.AudioDataJson json, Uri baseUri) {
            // Uri(Uri, string) resolution: a relative url is placed after the base's last '/', and
            // an absolute url replaces the base entirely.
            return new TourAudio(new Uri(baseUri, json.url), json.ToTourAudioOptions());
        }


        public static TourAudioOptions ToTourAudioOptions(this JsonTourMetaData.AudioDataJson json) {
            return new TourAudioOptions(json.loop, json.pause, json.volume);
        }

        public static Dictionary<string, TourAudio> ToTourAudioDictionary(
            this Dictionary<string, JsonTourMetaData.AudioDataJson> rawDict,
            Uri baseUri)
        {
            return rawDict.ToDictionary(pair => pair.Key,
                pair => pair.Value.ToTourAudio(baseUri));
        }
        
        public static Dictionary<string, TourAudioOptions?> ToNullableTourAudioOptionsDictionary(
            this Dictionary<string, JsonTourMetaData.AudioDataJson> rawDict) {
            // An entry with none of volume, loop or pause set maps to null rather than to options
            // holding three nulls. For example, {url:"x"} gives null, while {volume:0.5} gives
            // options with only volume set. Keys are kept unchanged.
            return rawDict.ToDictionary(pair => pair.Key,
                pair => !pair.Value.IsEmptyAsOption ? pair.Value.ToTourAudioOptions() : default(TourAudioOptions?));
        }
    }
}
