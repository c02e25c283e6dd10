/*
 * Checks how TourMetaDataDeserializer.Execute turns tour JSON into TourMetaData, both for the
 * sample tour's meta.json read through SampleTour.Meta and for small inline documents. Parse wraps
 * a meta_full fragment in the fields every document needs (id, title, skyboxes 5 and 3, empty
 * passways and floors, start) and resolves relative URLs against a fixed https domain. Act builds
 * on Parse to read back a single action. Expected URLs for the sample come from At, which resolves
 * against the file URI of meta.json. The tests share no mutable state, so their order does not
 * matter.
 */
using System;
using System.Linq;
using Core.TourModules.ActionModule;
using Core.TourModules.OverlayModule;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using Xunit;
using Action = Core.TourModules.ActionModule.Action;
using static Core.TourModules.OverlayModule.Overlay;

namespace Core.Tests
{
    public class MetaTests
    {
        private static readonly Uri domain = new Uri("https://host/tours/1/");

        /// <summary>
        /// Resolving a relative path against the meta.json file URI replaces its last segment, so
        /// At("img/logo.png") names img/logo.png inside the sample tour folder, beside meta.json.
        /// </summary>
        private static Uri At(string path) => new Uri(SampleTour.MetaUri(), path);

        // Мета из фрагмента meta_full: к нему дописаны обязательные поля
        private static TourMetaData Parse(string full = "", string start = "{}", string title = "\"T\"", string lang = "en") =>
            TourMetaDataDeserializer.Execute($$"""
                {"result": {"id": 1, "title": {{title}}, "meta_full": {"skyboxes": {"5": {"pos": [1, 0, 0]}, "3": {"pos": [2, 0, 0]} },
                "passways": [], "floors": {}, "start": {{start}}{{full}} } } }
                """, lang, id => id, domain);

        /// <summary>
        /// The fragment starts with a comma because Parse inserts it right after the start object
        /// inside meta_full. The action is stored under key "a" and read back from Actions.
        /// </summary>
        private static Action Act(string json) =>
            Parse($$""", "actions": {"a": {{json}}}""").Actions["a"];

        /// <summary>
        /// Reads the real sample meta.json and checks one value of each kind. The point positions
        /// expected here are also the ones TourObjectTests uses for p1 to p3.
        /// </summary>
        [Fact]
        public void SampleMetaGivesPointsFloorsAudioOverlaysActionsShadowsAndUrls()
        {
            var meta = SampleTour.Meta();

            Assert.Equal(new[] { 1, 2, 3 }, meta.Points.Keys.OrderBy(k => k));
            var p1 = meta.Points[1];
            var p2 = meta.Points[2];
            Assert.Equal(new Vector3(-5, 1.5f, 2), p2.Position);
            // Quaternion (0, -0.7071068, 0, 0.7071068) is a -90 degree turn about Y.
            Assert.Equal(new Quaternion(0, -0.7071068f, 0, 0.7071068f), p2.Rotation);
            // Passway lists are expected exactly as given, in their order: point 2 lists 1, 3 and
            // 4, while point 1 lists only 2.
            Assert.Equal(new[] { 1, 3, 4 }, p2.Passways.Value);
            Assert.Equal(new[] { 2 }, p1.Passways.Value);
            Assert.Equal(("Hall", "Kitchen", ""), (p1.Title, p2.Title, meta.Points[3].Title));
            Assert.Equal(2, meta.Points[3].FloorId);
            // Point 3's centre texture path carries a ?2 query, while point 1's six paths checked
            // near the end have none.
            Assert.EndsWith(".jpg?2", meta.GetCenterCubemapTexturesPaths(3, 1024).First().AbsoluteUri);
            // Three audio cases: a key mapped to null options (music at point 1), a key with
            // options (voice), and a point with no audio at all, where Audio itself is null.
            Assert.Null(p1.Audio["music"]);
            Assert.Equal(new TourAudioOptions(false, null, 0.3f), p1.Audio["voice"]);
            Assert.Null(p2.Audio);
            Assert.Equal(new[] { "night" }, p1.Shadows);

            Assert.Equal("Ground floor", meta.Floor[1].Title);
            Assert.Equal(At("footage/floors/1.jpg"), meta.Floor[1].BigImage);
            // Floor 2's title comes from the fallback lambda passed in SampleTour.Meta, which
            // builds "Floor " + id; its BigImage stays null.
            Assert.Equal("Floor 2", meta.Floor[2].Title);
            Assert.Null(meta.Floor[2].BigImage);

            Assert.Equal((7, "Sample tour"), (meta.Id, meta.Title));
            Assert.Equal(At("audio/tone.mp3"), meta.Audio["music"].Url);
            // The expected options are a new instance, so this relies on TourAudioOptions
            // comparing by value. Volume 0.8 is also how TourLoaderTests finds the music
            // AudioSource.
            Assert.Equal(new TourAudioOptions(true, 0.5f, 0.8f), meta.Audio["music"].options);

            var o = meta.Overlays;
            var line = Assert.IsType<OverlayPolylineWidget>(o["line"].widget);
            Assert.Equal(new[] { new Vector3(-1, 0.02f, 1), new Vector3(-5, 0.02f, 1) }, line.coords);
            Assert.Equal(new[] { "go" }, o["line"].actions);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, Assert.IsType<OverlayPolygonWidget>(o["area"].widget).faces);
            Assert.Equal("Picture", o["area"].tooltip.Value.GetForLocaleOrDefault("en"));
            var spot = Assert.IsType<OverlayEllipseWidget>(o["spot"].widget);
            // The ellipse quaternion (-0.7071068, 0, 0, 0.7071068) is a -90 degree turn about X.
            Assert.Equal((new Vector2(0.8f, 0.5f), new Quaternion(-0.7071068f, 0, 0, 0.7071068f)), (spot.radiuses, spot.q));
            Assert.Equal(At("img/logo.png"), Assert.IsType<OverlayImageWidget>(o["logo"].widget).uri);
            var label = Assert.IsType<OverlayTextWidget>(o["label"].widget);
            Assert.Equal(1.5f, label.bar.aspect_ratio);
            Assert.Equal(Font.Aligment.left, label.font.align);
            Assert.Equal(new[] { "popup", "toggle" }, o["label"].actions);

            var a = meta.Actions;
            Assert.Equal(7, a.Count);
            Assert.False(a.ContainsKey("unknown"));
            var go = Assert.IsType<ActionGoto>(a["go"]);
            Assert.Equal((2, 1000), (go.skybox, go.duration));
            var popup = Assert.IsType<ActionPopup>(a["popup"]);
            // The sample popup gives width in percent and height in pixels;
            // ActionsTakeGotoOffsetPopupSizeDefaultsAndButtonColours covers the defaults used when
            // a value cannot be read.
            Assert.Equal((50f, UnitSize.percent, 300f, UnitSize.px),
                (popup.size.widthSize, popup.size.widthUnitSize, popup.size.heightSize, popup.size.heightUnitSize));
            var button = Assert.IsType<ButtonActionPopup>(Assert.Single(popup.buttons));
            Assert.Equal((new Uri("https://example.com/page"), Color.green), (button.url, button.color));
            Assert.Equal(At("img/photo.jpg"), popup.image);
            Assert.Equal(At("audio/tone.mp3"), Assert.IsType<ActionSound>(a["sound"]).url);
            Assert.Equal(At("video/clip.mp4"), Assert.IsType<ActionVideo>(a["video"]).urls["720"]);
            Assert.Equal(new Uri("https://example.com/"), Assert.IsType<ActionHref>(a["href"]).url);
            var tour = Assert.IsType<ActionTour>(a["tour"]);
            Assert.Equal((42, true, 3), (tour.id, tour.keep_position, tour.skybox));
            Assert.Equal("labels", Assert.IsType<ActionToggleOverlay>(a["toggle"]).classType);

            var shadow = meta.Shadow;
            // In the sample the default shadow "_" is listed first;
            // ShadowsGetDefaultWhenMissingAndNoPriceIsNull shows a missing "_" being appended
            // after the others instead.
            Assert.Equal(new[] { "_", "night" }, shadow.shadows.Keys);
            Assert.Equal("default", shadow.shadows["_"].title);
            Assert.Equal(100, Assert.Single(shadow.shadowsMultimenu).contents[1].price);
            Assert.Equal("{0} - {1} RUB", shadow.shadowsMultimenuPrice.item_format);
            Assert.Equal("Total {0} RUB", shadow.shadowsMultimenuPrice.total_format);

            Assert.Equal(At("footage/model.obj"), meta.ModelFileUrl);
            Assert.Equal(At("footage/model.mtl"), meta.Mtl);
            // Centre cubemap paths follow size/point-face, giving six files footage/1024/1-0.jpg
            // to 1-5.jpg for point 1 at size 1024.
            Assert.Equal(Enumerable.Range(0, 6).Select(i => At($"footage/1024/1-{i}.jpg")),
                meta.GetCenterCubemapTexturesPaths(1, 1024));
            Assert.True(meta.HasDollhouse && meta.HasBinocular);
            Assert.Equal(1, meta.StartTourPointId);
            // (0, -0.3826834, 0, 0.9238795) is a -45 degree turn about Y, which
            // TourObjectTests.RotateSpectatorKeepsPitchWithinLimits sees as yaw 315.
            Assert.Equal(new Quaternion(0, -0.3826834f, 0, 0.9238795f), meta.StartTourPointRotation);
        }

        [Fact]
        public void WithoutStartSkyboxBaseUrlsAndMtlStartsAtFirstSkyboxOnDomainWithoutDollhouse()
        {
            // Start gives only q and names no skybox. The first skybox in document order is
            // expected (5, not the smaller 3), and the rotation is identity rather than the given
            // q.
            var meta = Parse(start: """{"q": [0, 1, 0, 0]}""");
            Assert.Equal(5, meta.StartTourPointId);
            Assert.Equal(Quaternion.identity, meta.StartTourPointRotation);
            // The skybox pos [1, 0, 0] is expected as (-1, 0, 0), so the JSON x is negated on
            // load.
            Assert.Equal(new Vector3(-1, 0, 0), meta.Points[5].Position);
            // With no base URL in the document, cubemap paths resolve against domain.
            Assert.Equal(new Uri(domain, "512/5-0.jpg"), meta.GetCenterCubemapTexturesPaths(5, 512).First());
            // HasDollhouse is expected to be false for this document, which has no model or mtl
            // entries.
            Assert.False(meta.HasDollhouse);
        }

        [Fact]
        public void TitleIsPlainStringOrI18nFallingBackToFirstText()
        {
            Assert.Equal("Tour", Parse(title: "\"Tour\"").Title);
            const string i18n = """{"ru": "Тур", "en": "Tour"}""";
            Assert.Equal("Tour", Parse(title: i18n).Title);
            // Locale "en" picks "Tour". "de" is absent, so the first text in object order, the ru
            // one, is used.
            Assert.Equal("Тур", Parse(title: i18n, lang: "de").Title);
        }

        [Fact]
        public void ActionsTakeGotoOffsetPopupSizeDefaultsAndButtonColours()
        {
            // A non-numeric skybox such as "next" leaves skybox null and keeps skybox_offset. A
            // numeric string "4" becomes skybox 4 and drops the offset to null.
            var go = Assert.IsType<ActionGoto>(Act("""{"type": "goto", "skybox": "next", "skybox_offset": 1}"""));
            Assert.Equal((null, 1), (go.skybox, go.skybox_offset));
            go = Assert.IsType<ActionGoto>(Act("""{"type": "goto", "skybox": "4", "skybox_offset": 1}"""));
            Assert.Equal((4, null), (go.skybox, go.skybox_offset));

            // An unreadable width "abc" falls back to 60 percent while the readable "120px" is
            // kept. A one-element array gives both defaults, 60 percent by 50 percent, ignoring
            // its "30%".
            PopupSize Size(string size) => ((ActionPopup)Act($$"""{"type": "popup", "size": {{size}}}""")).size;
            var s = Size("""["abc", "120px"]""");
            Assert.Equal((60f, UnitSize.percent, 120f, UnitSize.px), (s.widthSize, s.widthUnitSize, s.heightSize, s.heightUnitSize));
            s = Size("""["30%"]""");
            Assert.Equal((60f, UnitSize.percent, 50f, UnitSize.percent), (s.widthSize, s.widthUnitSize, s.heightSize, s.heightUnitSize));

            var popup = (ActionPopup)Act("""
                {"type": "popup", "buttons": [{"url": "a", "class": "green"}, {"url": "b", "class": "red"}, {"url": "c", "class": "ok"}]}
                """);
            // Classes green and red map to those colours; any other class, here "ok", gives grey.
            // The relative url "c" resolves against domain.
            Assert.Equal(new[] { Color.green, Color.red, Color.grey }, popup.buttons.Cast<ButtonActionPopup>().Select(b => b.color));
            Assert.Equal(new Uri(domain, "c"), ((ButtonActionPopup)popup.buttons[2]).url);
        }

        [Fact]
        public void ShadowsGetDefaultWhenMissingAndNoPriceIsNull()
        {
            // Without a "_" entry, a default one titled "default" is appended after the given
            // shadows. No price block leaves shadowsMultimenuPrice null, and a document without
            // shadows leaves the dictionary itself null.
            var shadow = Parse(""", "shadows": {"night": {"title": "Night"}}""").Shadow;
            Assert.Equal(new[] { "night", "_" }, shadow.shadows.Keys);
            Assert.Equal("default", shadow.shadows["_"].title);
            Assert.Null(shadow.shadowsMultimenuPrice);
            Assert.Null(Parse().Shadow.shadows);
        }

        /// <summary>
        /// Both an empty object and a JSON null must throw ApplicationException rather than return
        /// metadata.
        /// </summary>
        [Theory]
        [InlineData("{}")]
        [InlineData("null")]
        public void EmptyMetaThrows(string raw) =>
            Assert.Throws<ApplicationException>(() => TourMetaDataDeserializer.Execute(raw, "en", id => id, domain));
    }
}
