/*
 * Turns deserialized overlay JSON records into read-only objects with defaults filled in. An
 * Overlay copies classes, tooltip and actions, then picks one Widget subclass from the type string
 * together with the runtime type of the JSON widget. Widget subclasses resolve colors through
 * JsonTourMetaData.GetColor, keeping their own default when it returns null. Nested Border, Bar,
 * Font, Arrow and Leg objects follow the same pattern.
 */
using System;
using Core.Utils;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Core.TourModules.OverlayModule
{
    public class Overlay
    {
        /// <summary>
        /// Base for every widget kind: a position and rotation, defaulting to Vector3.zero and
        /// Quaternion.identity when the JSON omits them.
        /// </summary>
        public abstract class Widget
        {
            public readonly Vector3 pos;
            public readonly Quaternion q;

            public Widget(JsonTourMetaData.OverlayJson.Widget widget)
            {
                if (widget.pos != null)
                    pos = widget.pos.Get();
                else pos = Vector3.zero;

                if (widget.q != null)
                    q = widget.q;
                else q = Quaternion.identity;
            }

            /// <summary>
            /// Used when a widget is built from parts rather than a JSON widget record, as for the
            /// label of a polyline.
            /// </summary>
            protected Widget(JsonTourMetaData.VelvovexVector3 pos,
                             JsonTourMetaData.VelvovexQuaternion q)
            {
                if (pos != null)
                    this.pos = pos.Get();
                else this.pos = Vector3.zero;

                if (q != null)
                    this.q = q;
                else this.q = Quaternion.identity;
            }
        }

        public readonly string[] classes;
        public readonly StringI18n? tooltip;
        public readonly Widget widget;
        public readonly string[] actions;

        public Overlay(JsonTourMetaData.OverlayJson overlay, Uri baseUri)
        {
            classes = overlay.@class;
            tooltip = overlay.tooltip;
            // actions stays null when the JSON has no actions object.
            actions = overlay.actions != null ? overlay.actions.value : null;
            // Both the type string and the runtime type of OverlayWidget must agree. Example: type
            // "polygon" with an ellipse record falls through to the log.
            if (overlay.type == "polyline" && overlay.OverlayWidget is JsonTourMetaData.OverlayJson.PolylineWidget polyline)
                widget = new OverlayPolylineWidget(polyline);
            else if (overlay.type == "polygon" && overlay.OverlayWidget is JsonTourMetaData.OverlayJson.PolygonWidget polygon)
                widget = new OverlayPolygonWidget(polygon);
            else if (overlay.type == "ellipse" && overlay.OverlayWidget is JsonTourMetaData.OverlayJson.EllipseWidget ellipse)
                widget = new OverlayEllipseWidget(ellipse);
            else if (overlay.type == "image" && overlay.OverlayWidget is JsonTourMetaData.OverlayJson.ImageWidget image)
                widget = new OverlayImageWidget(image, baseUri);
            else if (overlay.type == "text" && overlay.OverlayWidget is JsonTourMetaData.OverlayJson.TextWidget text)
                widget = new OverlayTextWidget(text);
            else
                Debug.Log("overlay type unknow: " + overlay.type);
        }

        public class OverlayPolylineWidget : Widget
        {
            public readonly Vector3[] coords;
            public readonly Color color = Color.green;
            public readonly float width = 0.002f;
            public readonly OverlayTextWidget text;
            public readonly Arrow startArrow;
            public readonly Arrow finishArrow;

            public OverlayPolylineWidget(JsonTourMetaData.OverlayJson.PolylineWidget widget) : base(widget)
            {
                if (widget.coords != null)
                {
                    // Coordinates arrive as a flat x, y, z list. Example: 7 floats give 2 points,
                    // read at i = 2 and 5 into slots 0 and 1, and the trailing value is dropped.
                    // Each triple goes through ToUnitySpaceConverter. With no coords the array
                    // stays null.
                    coords = new Vector3[widget.coords.Length / 3];
                    for (int i = 2; i < widget.coords.Length; i += 3)
                        coords[i / 3] = ToUnitySpaceConverter.Vector3(widget.coords[i - 2], widget.coords[i - 1], widget.coords[i]);
                }

                Color? color = JsonTourMetaData.GetColor(widget.color);
                if (color.HasValue)
                    this.color = color.Value;

                // Without a width the line keeps 0.002.
                if (widget.width.HasValue)
                    width = widget.width.Value;

                if (widget.text != null)
                {
                    // A label without a font gets the default Font, and a label without a bar gets
                    // no bar.
                    Font font = widget.text.font != null ? new Font(widget.text.font) : new Font();
                    Bar bar = widget.text.bar != null ? new Bar(widget.text.bar) : null;
                    // The label is billboarded without perspective, has no leg, and sits at the
                    // polyline's own pos with identity rotation.
                    text = new OverlayTextWidget(widget.text.content, true, false, font, bar, null,
                                                 widget.pos, null);
                }

                // Arrows are read only when exactly two entries are present, and either end may
                // still be null, leaving that end without an arrow.
                if (widget.arrows != null && widget.arrows.Length == 2)
                {
                    if (widget.arrows[0] != null)
                        startArrow = new Arrow(widget.arrows[0]);

                    if (widget.arrows[1] != null)
                        finishArrow = new Arrow(widget.arrows[1]);
                }
            }

            public class Arrow
            {
                public readonly float height;
                public readonly float diameter;
                public readonly string style;
                public readonly Color color = Color.green;

                public Arrow(JsonTourMetaData.OverlayJson.Arrow arrow)
                {
                    Color? color = JsonTourMetaData.GetColor(arrow.color);
                    if (color.HasValue)
                        this.color = color.Value;

                    // size is read as [height, diameter] only when it has exactly two values;
                    // otherwise both stay 0.
                    if (arrow.size != null && arrow.size.Length == 2)
                    {
                        height = arrow.size[0];
                        diameter = arrow.size[1];
                    }

                    style = arrow.style;
                }
            }
        }

        public class OverlayPolygonWidget : Widget
        {
            public readonly Vector3[] coords;
            public readonly Color fill = new(0, 1, 0, 0.7f);
            public readonly Color fillHover;
            public readonly int[] faces;
            public readonly Border border;

            public OverlayPolygonWidget(JsonTourMetaData.OverlayJson.PolygonWidget widget) : base(widget)
            {
                if (widget.coords != null)
                {
                    // Same flat-triple conversion as the polyline coordinates.
                    coords = new Vector3[widget.coords.Length / 3];
                    for (int i = 2; i < widget.coords.Length; i += 3)
                        coords[i / 3] = ToUnitySpaceConverter.Vector3(widget.coords[i - 2], widget.coords[i - 1], widget.coords[i]);
                }

                // Face indices are kept exactly as given, without checks against coords.
                faces = widget.faces;

                Color? fillColor = JsonTourMetaData.GetColor(widget.fill);
                if (fillColor.HasValue)
                    fill = fillColor.Value;

                // Falls back to the already resolved fill, so a missing hover color means no
                // visual change on hover.
                if (JsonTourMetaData.GetColor(widget.fill_hover) is { } fillHoverColor)
                    fillHover = fillHoverColor;
                else
                    fillHover = fill;

                // border stays null when the JSON has none.
                if (widget.border != null)
                    border = new Border(widget.border.color, widget.border.width);
            }
        }

        public class OverlayEllipseWidget : Widget
        {
            public readonly Vector2 radiuses; // semaxis lengths (a, b)
            public readonly Color fill = new(0, 1, 0, 0.7f);
            public readonly Color fillHover;
            public readonly Border border;

            public OverlayEllipseWidget(JsonTourMetaData.OverlayJson.EllipseWidget widget) : base(widget)
            {
                // Any count other than two leaves both semi-axes at zero.
                if (widget.radiuses != null
                 && widget.radiuses.Length == 2)
                {
                    radiuses = new Vector2(widget.radiuses[0], widget.radiuses[1]);
                }

                Color? fillColor = JsonTourMetaData.GetColor(widget.fill);
                if (fillColor.HasValue)
                    fill = fillColor.Value;

                if (JsonTourMetaData.GetColor(widget.fill_hover) is { } fillHoverColor)
                    fillHover = fillHoverColor;
                else
                    fillHover = fill;

                if (widget.border != null)
                    border = new Border(widget.border.color, widget.border.width);
            }
        }

        public class OverlayImageWidget : Widget
        {
            public readonly bool billboardmode;
            public readonly bool perspective = true; // for billboarding
            public readonly Uri uri;
            public readonly Uri url_hover;
            public readonly int? preset;
            public readonly float size;

            public OverlayImageWidget(JsonTourMetaData.OverlayJson.ImageWidget widget, Uri baseUri) : base(widget)
            {
                if (widget.billboardmode != null)
                    billboardmode = widget.billboardmode.Value;

                if (widget.perspective != null)
                    perspective = widget.perspective.Value;

                // Both URLs are resolved against baseUri. A hover URL is read only when a main URL
                // exists, and a relative URL with a null baseUri throws from the Uri constructor.
                if (!string.IsNullOrEmpty(widget.url))
                {
                    uri = new Uri(baseUri, widget.url);
                    if (!string.IsNullOrEmpty(widget.url_hover))
                        url_hover = new Uri(baseUri, widget.url_hover);
                }

                // Copied as-is; null means no preset.
                preset = widget.preset;

                // Defaults to 0.512 when no size is given.
                if (widget.size.HasValue)
                    size = widget.size.Value;
                else
                    size = 0.512f;
            }
        }

        public class OverlayTextWidget : Widget
        {
            public readonly bool billboardmode;
            public readonly bool perspective = true; // for billboarding
            public readonly StringI18n text;
            public readonly Font font;
            public readonly Bar bar;
            public readonly Leg leg;

            /// <summary>
            /// Missing billboardmode gives false and missing perspective keeps true. font always
            /// ends up non-null, while bar and leg remain null when absent.
            /// </summary>
            public OverlayTextWidget(JsonTourMetaData.OverlayJson.TextWidget widget) : base(widget)
            {
                text = widget.text;

                if (widget.billboardmode != null)
                    billboardmode = widget.billboardmode.Value;

                if (widget.perspective != null)
                    perspective = widget.perspective.Value;

                if (widget.font != null)
                    font = new Font(widget.font);
                else
                    font = new Font();

                if (widget.bar != null)
                    bar = new Bar(widget.bar);

                if (widget.leg != null)
                    leg = new Leg(widget.leg);
            }

            /// <summary>
            /// Takes every value directly, with no defaults applied except those of the base
            /// constructor for a null pos or q.
            /// </summary>
            public OverlayTextWidget(StringI18n text, bool billboardmode, bool perspective, Font font,
                                     Bar bar, Leg leg, JsonTourMetaData.VelvovexVector3 pos,
                                     JsonTourMetaData.VelvovexQuaternion q) : base(pos, q)
            {
                this.text = text;
                this.billboardmode = billboardmode;
                this.perspective = perspective;
                this.font = font;
                this.bar = bar;
                this.leg = leg;
            }

            public class Leg
            {
                public readonly Vector3 end;
                public readonly Color color = Color.green;
                public readonly float width = 0.1f;

                /// <summary>
                /// end comes from the JSON end vector, and the width always keeps 0.1 because it is
                /// never read.
                /// </summary>
                public Leg(JsonTourMetaData.OverlayJson.Leg leg)
                {
                    Color? color = JsonTourMetaData.GetColor(leg.color);
                    if (color.HasValue)
                        this.color = color.Value;
                    end = leg.end.Get();
                }
            }
        }

        public class Border
        {
            public readonly Color color = Color.black;
            public readonly float width;

            /// <summary>
            /// A color GetColor cannot resolve keeps black, and the width is copied unchanged.
            /// </summary>
            public Border(float[] color, float width)
            {
                Color? clr = JsonTourMetaData.GetColor(color);
                if (clr.HasValue)
                    this.color = clr.Value;
                this.width = width;
            }
        }

        public class Bar
        {
            public readonly float padding;
            public readonly Color color = Color.clear;
            public readonly float radius;
            public readonly Border border;
            public readonly float? aspect_ratio = default;

            /// <summary>
            /// padding and radius default to 0, the color to clear, and aspect_ratio stays null
            /// unless given.
            /// </summary>
            public Bar(JsonTourMetaData.OverlayJson.Bar bar)
            {
                Color? color = JsonTourMetaData.GetColor(bar.color);
                if (color.HasValue)
                    this.color = color.Value;

                if (bar.padding.HasValue)
                    padding = bar.padding.Value;

                if(bar.aspect_ratio!=null &&  bar.aspect_ratio.HasValue)
                    aspect_ratio = bar.aspect_ratio.Value;

                // radius and border are set only together, from the same border record.
                if (bar.border != null)
                {
                    radius = bar.border.radius;
                    border = new Border(bar.border.color, bar.border.width);
                }
            }
        }

        public class Font
        {
            public enum Aligment
            {
                center,
                left,
                right,
            }

            public readonly string family = "sans-serif";
            public readonly float size = 0.17f;
            public readonly bool bold;
            public readonly bool italic;
            public readonly Aligment align;
            public readonly Color color = Color.black;
            public readonly Border outline;

            /// <summary>
            /// Keeps every field initializer: sans-serif, size 0.17, black, center alignment, no
            /// outline.
            /// </summary>
            public Font() { } // Default initialization of all members
            public Font(JsonTourMetaData.OverlayJson.Font font)
            {
                if (!string.IsNullOrEmpty(font.family))
                    family = font.family;

                if (font.size.HasValue)
                    size = font.size.Value;

                if (font.bold.HasValue)
                    bold = font.bold.Value;

                if (font.italic.HasValue)
                    italic = font.italic.Value;

                // Only "left" and "right" are recognised; any other text keeps the default,
                // center.
                if (!string.IsNullOrEmpty(font.align))
                {
                    if (font.align == "left")
                        align = Aligment.left;
                    else if (font.align == "right")
                        align = Aligment.right;
                }

                Color? color = JsonTourMetaData.GetColor(font.color);
                if (color.HasValue)
                    this.color = color.Value;

                // outline stays null when the JSON has none.
                if (font.outline != null)
                    outline = new Border(font.outline.color, font.outline.width);
            }
        }
    }
}
