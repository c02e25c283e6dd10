/*
 * Defines the object graph that Newtonsoft.Json fills from a tour's metadata response.
 * JsonTourMetaResult wraps JsonTourMetaFull, whose meta_full holds JsonTourMetaData with skyboxes,
 * floors, audio, overlays, actions and shadows keyed by string ids; field names match the JSON
 * keys. The abstract OverlayJson, the IActionsInOverlay interface and AspectRatio are resolved by
 * OverlayConverter, ActionsInOverlayConverter and AspectRatioConverter. [Preserve] keeps these
 * reflection-only types from being removed by Unity's code stripping. VelvovexVector3,
 * VelvovexQuaternion and GetColor turn raw number arrays into Unity values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;


namespace Core.Utils.TourMetaDataDeserializing {
    [Preserve]
    public class JsonTourMetaResult {
        /// <summary>
        /// Envelope whose "result" member carries the full tour record.
        /// </summary>
        public JsonTourMetaFull result;
    }

    [Preserve]
    public class JsonTourMetaFull {
        /// <summary>
        /// Id тура
        /// </summary>
        public int id;

        /// <summary>
        /// Название тура
        /// </summary>
        public StringI18n title;

        /// <summary>
        /// Базовая ссылка для всех остальных файлов
        /// </summary>
        public string tour_baseurl;

        /// <summary>
        /// Базовая ссылка для footage
        /// </summary>
        public string footage_baseurl;

        /// <summary>
        /// Основная мета-инфа по туру
        /// </summary>
        public JsonTourMetaData meta_full;
    }

    [Preserve]
    public class JsonTourMetaData {
        public string Model => model;
        public string Mtl => mtl;

        /// <summary>
        /// Expects RGBA with the three colour channels on a 0–255 scale and alpha already in 0–1.
        /// For example, [255, 128, 0, 0.5] gives Color(1, 0.502, 0, 0.5). A null array or any
        /// length other than 4 returns null, leaving the default to the caller.
        /// </summary>
        public static UnityEngine.Color? GetColor(float[] color) {
            if (color == null || color.Length != 4)
                return null;

            return new UnityEngine.Color(color[0] / 255f, color[1] / 255f, color[2] / 255f, color[3]);
        }

        public bool binocular;
        public Dictionary<string, FloorJson> floors;
        public string model;
        public string mtl;
        public int[][] passways;
        public List<int> resolutions;
        public Dictionary<string, Skybox> skyboxes;
        public StartPoint start;
        public string status;
        public string type;
        public Dictionary<string, AudioDataJson> audio;
        public Dictionary<string, OverlayJson> overlays;
        public Dictionary<string, ActionJson> actions;
        public Dictionary<string, Shadow> shadows;
        public ShadowMultimenu[] shadows_multimenu;
        public ShadowsMultimenuPrice shadows_multimenu_price;

        /// <summary>
        /// Представляет кватернионы пришедшие из META данных
        /// Этот тип нужен для органичения неявного каста к UnityEngine.Quaternion
        /// </summary>
        public class VelvovexQuaternion : List<double> {
            /// <summary>
            /// A null list converts to Quaternion.identity. Otherwise elements 0–3 are passed in
            /// order to ToUnitySpaceConverter.Quaternion, so a non-null list needs at least four
            /// entries or the indexer throws ArgumentOutOfRangeException.
            /// </summary>
            public static implicit operator UnityEngine.Quaternion(VelvovexQuaternion q) {
                return q != null
                    ? ToUnitySpaceConverter.Quaternion((float) q[0], (float) q[1], (float) q[2], (float) q[3])
                    : UnityEngine.Quaternion.identity;
            }
        }

        // <summary>
        // Представляет вектора пришедшие из META данных
        // </summary>
        public class VelvovexVector3 : List<double> {
            /// <summary>
            /// Lists shorter than three elements yield Vector3.zero instead of throwing; elements
            /// after the third are ignored.
            /// </summary>
            public UnityEngine.Vector3 Get() {
                if (Count < 3)
                    return UnityEngine.Vector3.zero;

                return ToUnitySpaceConverter.Vector3((float) this[0], (float) this[1], (float) this[2]);
            }
        }

        [Preserve]
        public struct AudioDataJson {
            public string url;
            public float? volume;
            public bool? loop;
            public float? pause;

            /// <summary>
            /// True when none of the optional fields arrived, which makes
            /// ToNullableTourAudioOptionsDictionary map the entry to null; url is not considered.
            /// </summary>
            public bool IsEmptyAsOption => !volume.HasValue && !loop.HasValue && !pause.HasValue;
        }

        [Preserve]
        public abstract class OverlayJson {
            public string[] @class;
            public StringI18n? tooltip;
            public IActionsInOverlay actions;
            public string type;

            /// <summary>
            /// Each concrete overlay subclass returns its own typed widget field here, giving
            /// callers the shared pos and q without knowing the overlay kind.
            /// </summary>
            public abstract Widget OverlayWidget { get; }

            [Preserve]
            public class ActionInOverlay : IActionsInOverlay {
                public string click;

                /// <summary>
                /// Wraps the single action id in a one-element array so both action shapes expose
                /// the same string[]; a null or empty click gives null, not an empty array.
                /// </summary>
                public string[] value {
                    get {
                        if (!string.IsNullOrEmpty(click))
                            return new[] {click};

                        return null;
                    }
                }
            }

            [Preserve]
            public class ActionsInOverlay : IActionsInOverlay {
                public string[] click;

                /// <summary>
                /// Returns the click array exactly as deserialized, including null.
                /// </summary>
                public string[] value => click;
            }


            [Preserve]
            public abstract class Widget {
                /// <summary>
                /// Raw position and rotation, turned into Unity values through VelvovexVector3.Get
                /// and the VelvovexQuaternion implicit cast.
                /// </summary>
                public VelvovexVector3 pos;
                public VelvovexQuaternion q;
            }

            [Preserve]
            public class PolylineWidget : Widget {
                public float[] coords;
                public float[] color;
                public float? width;
                public OverlayTextWidget text;
                public Arrow[] arrows;
            }

            [Preserve]
            public class PolygonWidget : Widget {
                public float[] coords;
                public int[] faces;
                public float[] fill;

                public float[] fill_hover;

                public Border border;
            }

            [Preserve]
            public class EllipseWidget : Widget {
                public float[] radiuses;

                public float[] fill;

                public float[] fill_hover;

                public Border border;
            }

            [Preserve]
            public class ImageWidget : Widget {
                /// <summary>
                /// Nullable flags tell a key missing from the JSON (null) apart from an explicit
                /// false.
                /// </summary>
                public bool? billboardmode;

                public bool? perspective;
                public string url;
                public string url_hover;
                public int? preset;
                public float? size;
            }

            [Preserve]
            public class TextWidget : Widget {
                public bool? billboardmode;

                public bool? perspective;
                public StringI18n text;
                public Bar bar;
                public Font font;
                public Leg leg;
            }

            [Preserve]
            public class Bar {
                public BarBorder border;
                public float? padding;
                public float[] color;
                public AspectRatio aspect_ratio;
            }

            /// <summary>
            /// Filled by AspectRatioConverter. HasValue separates a real ratio from an absent or
            /// false one, because Value stays 0 whenever HasValue is false.
            /// </summary>
            [Preserve]
            public class AspectRatio {
                public float Value;
                public bool HasValue;

                public AspectRatio(float value) {
                    HasValue = true;
                    Value = value;
                }

                public AspectRatio(int value) {
                    HasValue = true;
                    Value = value;
                }

                /// <summary>
                /// true stands for a default ratio of 1; false leaves Value at 0 and HasValue
                /// false.
                /// </summary>
                public AspectRatio(bool hasValue) {
                    HasValue = hasValue;
                    if (hasValue)
                        Value = 1f;
                }
            }

            public class Border {
                public float[] color;
                public float width;
            }

            public class BarBorder {
                public float[] color;
                public float width;
                public float radius;
            }

            public class Font {
                public string family;
                public float? size;
                public bool? bold;
                public bool? italic;
                public string align;
                public float[] color;
                public Border outline;
            }

            public class OverlayTextWidget {
                public StringI18n content;
                public Font font;
                public Bar bar;
            }

            public class Arrow {
                public float[] color;
                public float[] size;
                public string style;
            }

            public class Leg {
                public float[] color;
                public VelvovexVector3 end;
            }

            [Preserve]
            public interface IActionsInOverlay {
                string[] value { get; }
            }
        }

        [Preserve]
        public class OverlayPolylineJson : OverlayJson {
            public PolylineWidget widget;
            public override Widget OverlayWidget => widget;
        }

        [Preserve]
        public class OverlayPolygonJson : OverlayJson {
            public PolygonWidget widget;
            public override Widget OverlayWidget => widget;
        }

        [Preserve]
        public class OverlayEllipseJson : OverlayJson {
            public EllipseWidget widget;
            public override Widget OverlayWidget => widget;
        }

        [Preserve]
        public class OverlayImageJson : OverlayJson {
            public ImageWidget widget;
            public override Widget OverlayWidget => widget;
        }

        [Preserve]
        public class OverlayTextJson : OverlayJson {
            public TextWidget widget;
            public override Widget OverlayWidget => widget;
        }

        [Preserve]
        public abstract class ActionJson {
            public string type;
        }

        [Preserve]
        public class ActionGotoJson : ActionJson {
            public string skybox;
            public VelvovexQuaternion q;
            public int duration;
            public int? skybox_offset;
        }

        [Preserve]
        public class ActionPopupJson : ActionJson {
            public float[] bg;
            public string[] size;
            public string html;
            public string html_get;
            public string iframe;
            public StringI18n? title;
            public StringI18n? body;
            public string image;
            public ButtonActionPopup[] buttons;
        }

        [Preserve]
        public class ButtonActionPopup {
            public StringI18n? text;
            public string url;
            public string @class; // Predefined values: ok, cancel
        }

        [Preserve]
        public class ActionSoundJson : ActionJson {
            public string url;
        }

        [Preserve]
        public class ActionVideoJson : ActionJson {
            public Dictionary<string, string> urls;
            public string[] size;
        }

        [Preserve]
        public class ActionHrefJson : ActionJson {
            public string url;
            public string target;
        }

        [Preserve]
        public class ActionTourJson : ActionJson {
            public int id;

            /// <summary>
            /// Оставалять позицию по трансляции при переходе в другой тур
            /// </summary>
            public bool keep_position;

            public string skybox;
            public VelvovexQuaternion q;
            public string target; // used only in fullscreen mode. self, _self, _top, _parent, _blank
        }

        [Preserve]
        public class ActionToggleOverlayJson : ActionJson {
            public string @class;
        }

        [Preserve]
        public class Shadow {
            public bool disabled;
            public string title;
            public int order;
            public EnterShadow enter;
            public Dictionary<string, string> multichoice;

            public class EnterShadow {
                public string effect;
                public float speed;
            }


            /// <summary>
            /// Id string of the default shadow; DefaultShadow below is the matching entry, enabled
            /// and titled "default".
            /// </summary>
            public static string DefaultId = "_";

            // ReSharper disable once StringLiteralTypo
            public static Shadow DefaultShadow = new Shadow() {
                disabled = false,
                title = "default"
            };
        }

        public class ShadowMultimenu {
            public Content[] contents;
            public string title;
            public string multichoice_key;

            public class Content {
                public string id;
                public int price;
                public string title;
            }
        }

        public class ShadowsMultimenuPrice {
            public Invoice invoice;
            public string item_format;
            public string total_format;

            /// <summary>
            /// Parameterless constructor, which Newtonsoft uses by default when building the object
            /// from JSON, filling the fields as they are read.
            /// </summary>
            public ShadowsMultimenuPrice() {
            }

            //временная заглушка. приходит еще в булевом формате
            public ShadowsMultimenuPrice(JsonTourMetaData.ShadowsMultimenuPrice price) {
                // Copies invoice and rewrites both format strings from named placeholders into
                // string.Format indexes. For items, {name} becomes {0} and {price} becomes {1};
                // for the total, {price} becomes {0}.
                invoice = price.invoice;

                // A format without {price} is replaced whole by the default, even if it contains
                // {name}. For example, "{name} only" becomes "{0} - {1}".
                if (string.IsNullOrEmpty(price.item_format) || !price.item_format.Contains("{price}")) {
                    item_format = DefaultItemFormat;
                }
                else {
                    item_format = price.item_format.Replace("{name}", "{0}").Replace("{price}", "{1}"); // Example: from "{name} - {price}₽" to "{0} - {1}₽"
                }

                if (string.IsNullOrEmpty(price.total_format) || !price.total_format.Contains("{price}")) {
                    total_format = DefaultTotalFormat;
                }
                else {
                    // For example, "Total: {price}" becomes "Total: {0}", ready for string.Format
                    // with the sum as its only argument.
                    total_format = price.total_format.Replace("{price}", "{0}");
                }
            }

            public class Invoice {
            }


            /// <summary>
            /// Defaults already in index form: the item format takes the name then the price, and
            /// the total format takes just the price.
            /// </summary>
            public static string DefaultItemFormat = "{0} - {1}";
            public static string DefaultTotalFormat = "{0}";
        }

        /// <summary>
        /// Raw floor entry; small and big stay as strings here, while the Floor struct in
        /// TourMetaData.cs holds its images as Uri.
        /// </summary>
        public struct FloorJson {
            // Floor title
            public StringI18n? title;

            // Floor upper image
            public string small;

            // Floor map
            public string big;
        }

        [Preserve]
        public struct Skybox {
            /// <summary>
            /// Id floor
            /// Should start from 1.
            /// </summary>
            public int floor;

            public VelvovexVector3 pos;
            public VelvovexQuaternion q;
            public double? markerY;
            public int revision;
            public bool disabled;
            public StringI18n? title;
            public Dictionary<string, AudioDataJson> audio;
            public string[] shadows;
        }

        /// <summary>
        /// Tour entry point: a skybox id and the initial view rotation, where a null q converts to
        /// identity through VelvovexQuaternion.
        /// </summary>
        [Preserve]
        public struct StartPoint {
            public string skybox;
            public VelvovexQuaternion q;
        }
    }
}
