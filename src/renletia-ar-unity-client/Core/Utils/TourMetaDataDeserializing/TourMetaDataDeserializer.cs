/*
 * Turns the raw tour metadata JSON into a TourMetaData object. Execute deserializes the text with
 * the custom converters and rejects a result that lacks result or meta_full. Extract then resolves
 * the footage and tour base URLs against the domain, picks the start point and rotation, and
 * assembles the model, floors, tour points, audio, overlays and actions. Floors, tour points and
 * passways come from the helpers below, which parse the string keys of the JSON dictionaries into
 * integer ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Core.TourModules.ActionModule;
using Core.TourModules.OverlayModule;
using Newtonsoft.Json;
using UnityEngine;
using AudioDataJson = Core.Utils.TourMetaDataDeserializing.JsonTourMetaData.AudioDataJson;
using FloorJson = Core.Utils.TourMetaDataDeserializing.JsonTourMetaData.FloorJson;
using Skybox = Core.Utils.TourMetaDataDeserializing.JsonTourMetaData.Skybox;

namespace Core.Utils.TourMetaDataDeserializing
{
    public static class TourMetaDataDeserializer
    {
        public static TourMetaData Execute(string raw, string isoLangCode, Func<string, string> defaultFloorName, Uri domainUri)
        {
            var deserialized = JsonConvert.DeserializeObject<JsonTourMetaResult>(raw, new VelvovexStringConverter(),
                new OverlayConverter(), new ActionConverter(), new ActionsInOverlayConverter(), new AspectRatioConverter());

            // A null at any of these three levels means no usable metadata arrived, so the call
            // fails with ApplicationException instead of returning partial data.
            if (deserialized == null
                || deserialized.result == null
                || deserialized.result.meta_full == null)
            {
                throw new ApplicationException("Десериализован пустой массив метаданных");
            }

            return Extract(deserialized.result, isoLangCode, defaultFloorName, domainUri);
        }

        private static TourMetaData Extract(
            JsonTourMetaFull json,
            string isoLangCode,
            Func<string, string> defaultFloorNameFunc,
            Uri domainUri
        )
        {
            var urlStartWithRegex = new Regex("^https?://");

            var footageBaseUri = string.IsNullOrEmpty(json.footage_baseurl) ? domainUri :
                urlStartWithRegex.IsMatch(json.footage_baseurl) ? new Uri(json.footage_baseurl) : new Uri(domainUri, json.footage_baseurl.Substring(1));

            var tourBaseUri = string.IsNullOrEmpty(json.tour_baseurl) ? domainUri :
                urlStartWithRegex.IsMatch(json.tour_baseurl) ? new Uri(json.tour_baseurl) : new Uri(domainUri, json.tour_baseurl.Substring(1));

            // The stored start rotation is used only when present, and it is reset below if the
            // start point itself is replaced.
            var startRotation = json.meta_full.start.q != null ? json.meta_full.start.q : Quaternion.identity;

            int startSkyboxId;
            // A missing or non-numeric start skybox falls back to the first skybox entry. The
            // rotation then returns to identity because the stored one belonged to the other
            // point. An empty skyboxes map makes First throw, and a non-numeric first key makes
            // int.Parse throw.
            if (string.IsNullOrEmpty(json.meta_full.start.skybox)
                || !int.TryParse(json.meta_full.start.skybox, out startSkyboxId))
            {
                var firstSkybox = json.meta_full.skyboxes.First();
                startSkyboxId = int.Parse(firstSkybox.Key);
                startRotation = Quaternion.identity;
            }

            return new TourMetaData(
                id: json.id,
                title: json.title.GetForLocaleOrDefault(isoLangCode),
                footageBaseUrl: footageBaseUri,
                tourBaseUrl: tourBaseUri,
                modelFileUrl: new Uri(footageBaseUri, json.meta_full.Model),
                mtlFileUrl: new Uri(footageBaseUri, json.meta_full.Mtl),
                points: ExtractTourPoints(json.meta_full, isoLangCode),
                hasBinocular: json.meta_full.binocular,
                resolutions: json.meta_full.resolutions,
                startTourPointId: startSkyboxId,
                startTourPointRotation: startRotation,
                floor: ExtractFloors(footageBaseUri, json.meta_full, isoLangCode, defaultFloorNameFunc),
                audio: json.meta_full.audio == null ? null : json.meta_full.audio.ToTourAudioDictionary(tourBaseUri),
                overlays: OverlayDeserializer.Deserialize(json.meta_full.overlays, tourBaseUri),
                actions: ActionDeserializer.Deserialize(json.meta_full.actions, tourBaseUri, json.id, json.title.GetForLocaleOrDefault(isoLangCode)),
                shadows: json.meta_full.shadows,
                shadows_multimenu: json.meta_full.shadows_multimenu,
                shadows_multimenu_price: json.meta_full.shadows_multimenu_price,
                hasDollhouse: !string.IsNullOrEmpty(json.meta_full.Mtl)
            );
        }

        /// <summary>
        /// Each floor key becomes an integer id. A title missing from the JSON is replaced by
        /// defaultFloorNameFunc applied to the raw key string, and empty image paths give null
        /// URLs. Keys such as "1" and "01" parse to the same id and make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        private static Dictionary<int, Floor> ExtractFloors(
            Uri baseUri,
            JsonTourMetaData json,
            string isoLangCode,
            Func<string, string> defaultFloorNameFunc
        )
        {
            return
                json.floors.Select(pair =>
                {
                    string EvaluateName(StringI18n? maybeName, string floorId)
                    {
                        return maybeName == null ? defaultFloorNameFunc(floorId) : maybeName.Value.GetForLocaleOrDefault(isoLangCode);
                    }

                    return new KeyValuePair<int, Floor>(int.Parse(pair.Key),
                        new Floor(EvaluateName(pair.Value.title, pair.Key),
                            string.IsNullOrEmpty(pair.Value.big) ? null : new Uri(baseUri, pair.Value.big),
                            string.IsNullOrEmpty(pair.Value.small) ? null : new Uri(baseUri, pair.Value.small)
                        )
                    );
                })
                .ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Builds one TourPoint per enabled skybox, keyed by its parsed id. Disabled skyboxes are
        /// dropped, but the merged passway lists are used as they are, without filtering. A point
        /// with no passway gets an empty array, and a missing title becomes an empty string.
        /// </summary>
        private static Dictionary<int, TourMetaData.TourPoint> ExtractTourPoints(JsonTourMetaData json, string isoLangCode)
        {
            var passways = MergePassways(json.passways);
            return json.skyboxes
                .Where(pair => !pair.Value.disabled)
                .Select(pair =>
                {
                    var pointId = int.Parse(pair.Key);
                    var ways = passways.ContainsKey(pointId) ? passways[pointId].ToArray() : new int[0];
                    return new KeyValuePair<int, TourMetaData.TourPoint>(pointId,
                        new TourMetaData.TourPoint
                        {
                            Title = pair.Value.title != null ? pair.Value.title.Value.GetForLocaleOrDefault(isoLangCode) : string.Empty,
                            Position = pair.Value.pos.Get(),
                            Rotation = pair.Value.q,
                            Passways = new TourMetaData.Passways(ways),
                            FloorId = pair.Value.floor,
                            Audio = ExtractAudioSlugOptions(pair),
                            TexturesRevision = pair.Value.revision,
                            Shadows = pair.Value.shadows
                        });
                })
                .ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// Turns the [from, to] pairs into an undirected adjacency map by adding each link in both
        /// directions; e.g. [[1,2],[2,3]] gives 1:[2], 2:[1,3], 3:[2]. Elements beyond the first
        /// two of a pair are ignored. A pair listed twice gives repeated neighbours, and a pair
        /// with fewer than two elements throws.
        /// </summary>
        private static Dictionary<int, List<int>> MergePassways(int[][] pass)
        {
            var passways = new Dictionary<int, List<int>>();
            foreach (var passway in pass)
            {
                int from = passway[0];
                int to = passway[1];

                if (!passways.ContainsKey(from))
                {
                    passways.Add(from, new List<int>());
                }

                passways[from].Add(to);

                if (!passways.ContainsKey(to))
                {
                    passways.Add(to, new List<int>());
                }

                passways[to].Add(from);
            }

            return passways;
        }

        /// <summary>
        /// An absent audio map and an empty one both yield null, so a point gets either real audio
        /// options or null, never an empty dictionary.
        /// </summary>
        private static Dictionary<string, TourAudioOptions?> ExtractAudioSlugOptions(KeyValuePair<string, Skybox> x)
        {
            if (x.Value.audio == null)
            {
                return null;
            }

            return x.Value.audio.Count == 0 ? null : x.Value.audio.ToNullableTourAudioOptionsDictionary();
        }

    }
}
