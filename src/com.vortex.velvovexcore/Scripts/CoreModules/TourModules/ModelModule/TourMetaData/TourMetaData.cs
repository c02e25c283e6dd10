/*
 * Holds the tour after conversion from the raw JSON types: points keyed by int, floors, audio,
 * overlays, actions and shadow info, plus the base URLs used to build asset addresses. The
 * constructor resolves the model and material paths against the footage base. The
 * Get*CubemapTexturesPaths methods build a point's six face URLs from FootageBaseUrl, the
 * requested resolution, an optional left/right folder and shadow id, and the point's texture
 * revision. TourAudio and TourAudioOptions are produced by AudioDeserializer, and Floor carries a
 * floor's title and images.
 */
using System;
using System.Collections.Generic;
using Core.TourModules.ActionModule;
using Core.TourModules.OverlayModule;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using Action = Core.TourModules.ActionModule.Action;


namespace Core.Utils.TourMetaDataDeserializing {
    public class TourMetaData {
        public int Id { get; }
        public string Title { get; }

        public bool HasBinocular { get; }
        public bool HasDollhouse { get; }
        
        /// <summary>
        /// Доступны разрешения от 1024 до 5120, но в настоящий момент доступные для отображения всегда такие: 1024*, 2048, 3072, 4096
        /// </summary>
        public List<int> Resolutions { get; }
        
        /// <summary>
        /// Base url for footages.
        /// Always ends with /1080/90/footage/
        /// </summary>
        private Uri FootageBaseUrl { get; }

        /// <summary>
        /// Base url for tour.
        /// Always ends with /tour/{tour_id}
        /// </summary>
        private Uri TourBaseUrl { get; }

        /// <summary>
        /// Lazy iterator: Points is read only when enumeration starts, so an unknown tourPoint
        /// throws KeyNotFoundException at the first MoveNext, not at this call. Example: resolution
        /// 2048, point 5 and revision 3 yield 2048/5-0.jpg?3 through 2048/5-5.jpg?3, resolved
        /// against FootageBaseUrl. That base needs its trailing '/', or its last segment would be
        /// replaced.
        /// </summary>
        public IEnumerable<Uri> GetCenterCubemapTexturesPaths(int tourPoint, int resolution) {
            var revision = Points[tourPoint].TexturesRevision;
            //f,b,u,d,r,l order
            for (var i = 0; i < 6; i++) {
                yield return new Uri(FootageBaseUrl, $"{resolution}/{tourPoint}-{i}.jpg{GetRevision(revision)}");
            }
        }

        /// <summary>
        /// Same six files as the center set with a left/ folder before the file name, e.g.
        /// 2048/left/5-0.jpg.
        /// </summary>
        public IEnumerable<Uri> GetLeftCubemapTexturesPaths(int tourPoint, int resolution) {
            var revision = Points[tourPoint].TexturesRevision;
            //f,b,u,d,r,l order
            for (var i = 0; i < 6; i++) {
                yield return new Uri(FootageBaseUrl, $"{resolution}/left/{tourPoint}-{i}.jpg{GetRevision(revision)}");
            }
        }


        public IEnumerable<Uri> GetRightCubemapTexturesPaths(int tourPoint, int resolution) {
            var revision = Points[tourPoint].TexturesRevision;
            //f,b,u,d,r,l order
            for (var i = 0; i < 6; i++) {
                yield return new Uri(FootageBaseUrl, $"{resolution}/right/{tourPoint}-{i}.jpg{GetRevision(revision)}");
            }
        }

        /// <summary>
        /// Shadow variant: the same six files under shadows/{shadowId}/. For example, shadow "a",
        /// resolution 1024, point 2 and revision 0 give shadows/a/1024/2-0.jpg with no query.
        /// </summary>
        public IEnumerable<Uri> GetCenterCubemapTexturesPaths(int tourPoint, int resolution, string shadowId) {
            var revision = Points[tourPoint].TexturesRevision;
            //f,b,u,d,r,l order
            for (var i = 0; i < 6; i++) {
                yield return new Uri(FootageBaseUrl,
                    $"shadows/{shadowId}/{resolution}/{tourPoint}-{i}.jpg{GetRevision(revision)}");
            }
        }

        public IEnumerable<Uri> GetLeftCubemapTexturesPaths(int tourPoint, int resolution, string shadowId) {
            var revision = Points[tourPoint].TexturesRevision;
            //f,b,u,d,r,l order
            for (var i = 0; i < 6; i++) {
                yield return new Uri(FootageBaseUrl,
                    $"shadows/{shadowId}/{resolution}/left/{tourPoint}-{i}.jpg{GetRevision(revision)}");
            }
        }


        public IEnumerable<Uri> GetRightCubemapTexturesPaths(int tourPoint, int resolution, string shadowId) {
            var revision = Points[tourPoint].TexturesRevision;
            //f,b,u,d,r,l order
            for (var i = 0; i < 6; i++) {
                yield return new Uri(FootageBaseUrl,
                    $"shadows/{shadowId}/{resolution}/right/{tourPoint}-{i}.jpg{GetRevision(revision)}");
            }
        }

        /// <summary>
        /// A revision of 0 adds nothing. Any other value becomes a query string such as ?7, so the
        /// URL changes whenever the revision changes.
        /// </summary>
        private string GetRevision(int revision) {
            return revision == 0 ? "" : $"?{revision}";
        }


        public int StartTourPointId { get; }
        public Quaternion StartTourPointRotation { get; set; }

        public struct Passways {
            public Passways(int[] value) {
                Value = value;
            }

            public int[] Value { get; }
        }

        public struct TourPoint {
            public string Title;
            public Vector3 Position;
            public Quaternion Rotation;
            public Passways Passways;
            public int FloorId;
            /// <summary>
            /// Fed to GetRevision for every cubemap URL of this point; 0 omits the query.
            /// </summary>
            public int TexturesRevision;
            /// <summary>
            /// Per-point audio settings; a null value means the source entry had no option fields
            /// (see ToNullableTourAudioOptionsDictionary).
            /// </summary>
            public Dictionary<string, TourAudioOptions?> Audio;
            public string[] Shadows;
        }

        public Uri ModelFileUrl { get; }
        public Uri Mtl { get; }
        public Dictionary<int, Floor> Floor { get; }

        public Dictionary<int, TourPoint> Points;
        public Dictionary<string, TourAudio> Audio;
        public Dictionary<string, Overlay> Overlays;
        public Dictionary<string, Action> Actions;
        public ShadowInfo Shadow;

        public TourMetaData(int id, string title,
            Uri footageBaseUrl, Uri tourBaseUrl, Uri modelFileUrl, Uri mtlFileUrl,
            Dictionary<int, TourPoint> points, bool hasBinocular, List<int> resolutions,
            int startTourPointId, Quaternion startTourPointRotation,
            Dictionary<int, Floor> floor,
            Dictionary<string, TourAudio> audio, Dictionary<string, Overlay> overlays,
            Dictionary<string, Action> actions,
            Dictionary<string, JsonTourMetaData.Shadow> shadows, JsonTourMetaData.ShadowMultimenu[] shadows_multimenu,
            JsonTourMetaData.ShadowsMultimenuPrice shadows_multimenu_price, bool hasDollhouse) {
            Id = id;
            Title = title;

            FootageBaseUrl = footageBaseUrl;
            TourBaseUrl = tourBaseUrl;

            // Model and material resolve against the footage base, not TourBaseUrl; an absolute
            // modelFileUrl or mtlFileUrl is kept as is.
            ModelFileUrl = new Uri(footageBaseUrl, modelFileUrl);
            Mtl = new Uri(footageBaseUrl, mtlFileUrl);

            Points = points;
            HasBinocular = hasBinocular;
            Resolutions = resolutions;
            StartTourPointId = startTourPointId;
            StartTourPointRotation = startTourPointRotation;
            HasDollhouse = hasDollhouse;

            Floor = floor;

            Audio = audio;
            Overlays = overlays;
            Actions = actions;

            Shadow = new ShadowInfo(shadows, shadows_multimenu, shadows_multimenu_price);
        }
    }

    public struct TourAudio {
        public TourAudio(Uri url, TourAudioOptions options) {
            this.options = options;
            this.url = url;
        }

        /// <summary>
        /// Url is read-only, while options is a public field. Because TourAudio is a struct,
        /// changing options on a copy does not touch the value stored in a dictionary.
        /// </summary>
        public Uri Url => url;
        public TourAudioOptions options;

        private readonly Uri url;
    }

    public struct TourAudioOptions {
        /// <summary>
        /// Positional order is loop, pause, volume. Callers must keep it, since swapping the two
        /// float? arguments would compile and mix up pause and volume.
        /// </summary>
        public TourAudioOptions(bool? loop, float? pause, float? volume) {
            this.loop = loop;
            this.pause = pause;
            this.volume = volume;
        }

        /// <summary>
        /// Null values print as empty text, e.g. "Volume : , Loop : True, Pause : ".
        /// </summary>
        public override string ToString() {
            return $"Volume : {volume}, Loop : {loop}, Pause : {pause}";
        }

        public bool? loop;
        public float? pause;
        public float? volume;
    }

    public struct Floor {
        /// <summary>
        /// All values are set only here; either image may be null.
        /// </summary>
        public Floor(string title, Uri bigImage, Uri smallImage) {
            Title = title;
            BigImage = bigImage;
            SmallImage = smallImage;
        }

        /// <summary>
        /// Имя этажа
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Полноразмерная миникарта
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public Uri BigImage { get; }

        /// <summary>
        /// Миниатюра для обложки
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public Uri SmallImage { get; }
    }
}
