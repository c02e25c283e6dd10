/*
 * Turns deserialized action records from the tour metadata into runtime action objects.
 * CreateAction picks a subclass by the record's concrete JSON type and returns null for any other
 * type. Each subclass copies its fields and resolves relative URLs against baseUri. Popup and
 * video sizes come from GetSize, which reads "N%" or "Npx" strings and falls back to 60% by 50%.
 * Popup buttons are either URL buttons with a colour or a tour button carrying a tour id.
 */
using System;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using static Core.Utils.TourMetaDataDeserializing.JsonTourMetaData;

namespace Core.TourModules.ActionModule
{
    public abstract class Action
    {
        /// <summary>
        /// The order of the cases only matters if one JSON type derives from another. The popup is
        /// the only action that receives tourId and the tour title.
        /// </summary>
        public static Action CreateAction(ActionJson value, Uri baseUri, int tourId, string title)
        {
            switch (value)
            {
                case ActionGotoJson json:
                    return new ActionGoto(json);
                case ActionPopupJson json:
                    return new ActionPopup(json, baseUri, tourId, title);
                case ActionSoundJson json:
                    return new ActionSound(json, baseUri);
                case ActionVideoJson json:
                    return new ActionVideo(json, baseUri);
                case ActionHrefJson json:
                    return new ActionHref(json, baseUri);
                case ActionTourJson json:
                    return new ActionTour(json);
                case ActionToggleOverlayJson json:
                    return new ActionToggleOverlay(json);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each of the two entries is parsed on its own. ["300px", "abc"] gives 300 px wide and the
        /// default 50 percent high, because "abc" parses to null and only the height falls back.
        /// </summary>
        protected PopupSize GetSize(string[] size)
        {
            (float sizeValue, UnitSize unitSize)? Get(string value)
            {
                // Drops the last character and parses the rest, so "80%" gives (80, percent). The
                // Contains check does not require the "%" to be at the end; a string like "8%0"
                // reaches TryParse as "8%" and fails.
                if (value.Contains("%") && value.Length > 1 && 
                    float.TryParse(value.Remove(value.Length - 1), out var resultPercent))
                {
                    return (resultPercent, UnitSize.percent);
                }

                // Drops the last two characters, so "300px" gives (300, px). The percent check
                // runs first, so a string containing "%" that parses there never gets this far.
                if (value.Contains("px") && value.Length > 2 && 
                    float.TryParse(value.Remove(value.Length - 2), out var resultPx))
                {
                    return (resultPx, UnitSize.px);
                }
                return null;
            }
            
            var width = 60f;
            var height = 50f;
            var unitSizeDefault = UnitSize.percent;

            // A missing array, a length other than two, or an empty entry gives the full default
            // of 60 by 50 percent for both sides.
            if (size == null || size.Length != 2 || string.IsNullOrEmpty(size[0]) || string.IsNullOrEmpty(size[1]))
            {
                return new PopupSize(width, unitSizeDefault, height, unitSizeDefault);
            }

            var resultWidth = Get(size[0]);
            var resultHeight = Get(size[1]);

            // The value and the unit fall back together, because each comes from the same nullable
            // tuple.
            return new PopupSize(resultWidth?.sizeValue ?? width, resultWidth?.unitSize ?? unitSizeDefault,
                resultHeight?.sizeValue ?? height, resultHeight?.unitSize ?? unitSizeDefault);
        }
    }
    
    public class ActionGoto : Action
    {
        public readonly int? skybox;
        public readonly int? skybox_offset;
        public readonly Quaternion q;
        public readonly int duration;
        
        public ActionGoto(ActionGotoJson value)
        {
            // A numeric skybox id takes precedence, and skybox_offset then stays null. An empty or
            // non-numeric skybox string falls through to the offset instead.
            if (!string.IsNullOrEmpty(value.skybox) && int.TryParse(value.skybox, out var id))
            {
                skybox = id;
            }
            else
            {
                skybox_offset = value.skybox_offset;
            }

            q = value.q;
            duration = value.duration;
        }
    }
    
    public class ActionPopup : Action
    {
        public readonly PopupSize size;
        public readonly Color bg = Color.black;
        public readonly StringI18n? title;
        public readonly StringI18n? body;
        public readonly Uri image;
        public readonly System.Collections.Generic.List<IButtonActionPopup> buttons = new System.Collections.Generic.List<IButtonActionPopup>();
        
        /// <summary>
        /// Runs through the content sources in order: html, then html_get, then iframe, then the
        /// structured title, body, image and buttons. The first one present wins and returns early,
        /// so later fields are ignored.
        /// </summary>
        public ActionPopup(ActionPopupJson value, Uri baseUri, int tourId, string tourTitle)
        {
            // GetColor returns null when the colour is missing or unreadable, and the field then
            // keeps its black initializer.
            var bg = JsonTourMetaData.GetColor(value.bg);

            if (bg != null)
            {
                this.bg = bg.Value;
            }
            size = GetSize(value.size);
            
            // Inline html does not open a URL. It yields a single tour button with tourId, and the
            // popup title is the tour title.
            if (!string.IsNullOrEmpty(value.html))
            {
                title = new StringI18n {Value = tourTitle};
                buttons.Add(new ButtonActionPopupTour(tourId));
                return;
            }
            
            // html_get and iframe each give one grey URL button labelled with the host of the
            // resolved address.
            if (!string.IsNullOrEmpty(value.html_get))
            {
                title = new StringI18n {Value = tourTitle};
                buttons.Add(new ButtonActionPopup(value.html_get, baseUri));
                return;
            }
            
            if (!string.IsNullOrEmpty(value.iframe))
            {
                title = new StringI18n {Value = tourTitle};
                buttons.Add(new ButtonActionPopup(value.iframe, baseUri));
                return;
            }
            
            // Reached only when none of the three content strings is set; title and body are then
            // copied as given, even if they are null.
            title = value.title;
            body = value.body;
            
            if (!string.IsNullOrEmpty(value.image))
            {
                image = new Uri(baseUri, value.image);
            }
            
            if (value.buttons != null)
            {
                foreach (var button in value.buttons)
                {
                    // Buttons without a url are dropped, because the button constructor needs a
                    // URL to resolve against baseUri.
                    if (string.IsNullOrEmpty(button.url))
                    {
                        continue;
                    }
                    buttons.Add(new ButtonActionPopup(button, baseUri));
                }
            }
        }
    }

    public class ActionSound : Action
    {
        public readonly Uri url;
        public ActionSound(ActionSoundJson value, Uri baseUri)
        {
            if (!string.IsNullOrEmpty(value.url))
            {
                url = new Uri(baseUri, value.url);
            }
        }
    }

    public class ActionVideo : Action
    {
        public readonly PopupSize size;
        public readonly System.Collections.Generic.Dictionary<string, Uri> urls = new System.Collections.Generic.Dictionary<string, Uri>();
        public ActionVideo(ActionVideoJson value, Uri baseUri)
        {
            size = GetSize(value.size);

            // Every entry's value is resolved against baseUri under its original key.
            foreach (var kvp in value.urls)
            {
                urls.Add(kvp.Key, new Uri(baseUri, kvp.Value));
            }
        }
    }

    public class ActionHref : Action
    {
        public readonly Uri url;
        public ActionHref(ActionHrefJson value, Uri baseUri)
        {
            if (!string.IsNullOrEmpty(value.url))
            {
                url = new Uri(baseUri, value.url);
            }
        }
    }

    public class ActionTour : Action
    {
        public readonly int id;
        public readonly bool keep_position;
        public readonly int? skybox;
        public readonly Quaternion q;

        public ActionTour(ActionTourJson value)
        {
            id = value.id;
            keep_position = value.keep_position;
            
            // skybox stays null when the string is missing or not an integer.
            if (!string.IsNullOrEmpty(value.skybox) && int.TryParse(value.skybox, out var skyboxOut))
            {
                skybox = skyboxOut;
            }

            q = value.q != null ? value.q : Quaternion.identity;
        }
    }

    public class ActionToggleOverlay : Action
    {
        public readonly string classType;

        public ActionToggleOverlay(ActionToggleOverlayJson value)
        {
            classType = value.@class;
        }
    }
    
    public class ButtonActionPopup : IButtonActionPopup
    {
        public readonly StringI18n? text;
        public readonly Uri url;
        public readonly Color color;

        public ButtonActionPopup(JsonTourMetaData.ButtonActionPopup button, Uri baseUri)
        {
            text = button.text;
            url = new Uri(baseUri, button.url);

            // Only "green" and "red" are recognised; any other class, including null, gives grey.
            switch (button.@class)
            {
                case "green":
                    color = Color.green;
                    break;
                case "red":
                    color = Color.red;
                    break;
                default:
                    color = Color.grey;
                    break;
            }
        }

        /// <summary>
        /// Used for html_get and iframe popups. The label is the host part of the resolved URL,
        /// since the record carries no text.
        /// </summary>
        public ButtonActionPopup(string buttonUrl, Uri baseUri)
        {
            url = new Uri(baseUri, buttonUrl);
            color = Color.grey;
            text = new StringI18n {Value = url.Host};
        }
    }
    
    public class ButtonActionPopupTour : IButtonActionPopup
    {
        public readonly int tourId;

        public ButtonActionPopupTour(int tourId)
        {
            this.tourId = tourId;
        }
    }

    /// <summary>
    /// Width and height each carry their own unit, so a popup can mix pixels and percent.
    /// </summary>
    public class PopupSize
    {
        public readonly float widthSize;
        public readonly UnitSize widthUnitSize;
        public readonly float heightSize;
        public readonly UnitSize heightUnitSize;
        
        public PopupSize(float widthSize, UnitSize widthUnitSize, float heightSize, UnitSize heightUnitSize)
        {
            this.widthSize = widthSize;
            this.widthUnitSize = widthUnitSize;
            this.heightSize = heightSize;
            this.heightUnitSize = heightUnitSize;
        }
    }
}
