/*
 * Runs TourLoader end to end on the sample tour and checks the modules it wires up. The
 * constructor creates the loader component and two eye transforms and sets metaUrl before any
 * frame runs. Load steps frames until the loader reports a tour or an error, then steps one more.
 * Each test then feeds the tour's observables and steps fixed 1/60 s frames, so frame counts in
 * the tests are durations: 30 frames are 0.5 s. Dispose disposes the tour and destroys the three
 * objects made here, and xunit creates a fresh instance for every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.DefaultBehaviours;
using Core.TourBuilder;
using Core.TourModules.ActionModule;
using Core.TourModules.AudioModule;
using Core.TourModules.BinocularModule;
using Core.TourModules.DollhouseModule;
using Core.TourModules.ModelModule;
using Core.TourModules.OverlayModule;
using Core.TourModules.RegularModule;
using Core.TourModules.ShadowModule;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using Xunit;
using Action = Core.TourModules.ActionModule.Action;
using Shadow = Core.Utils.TourMetaDataDeserializing.JsonTourMetaData.Shadow;

namespace Core.Tests
{
    public class TourLoaderTests : IDisposable
    {
        private readonly TourLoader loader;
        /// <summary>
        /// Eye transforms handed to the loader. The stereo test expects exactly one MeshRenderer
        /// under each, whose material shows that eye's cubemap.
        /// </summary>
        private readonly Transform leftEye = new GameObject("LeftEye").transform;
        private readonly Transform rightEye = new GameObject("RightEye").transform;

        /// <summary>
        /// Only fields are set here. MissingMetaFailsWithLoggedErrorAndNoTour replaces metaUrl
        /// after this constructor and still expects the error for the new path, so the loader is
        /// expected to read metaUrl only once frames run.
        /// </summary>
        public TourLoaderTests()
        {
            loader = new GameObject("Loader").AddComponent<TourLoader>();
            loader.metaUrl = SampleTour.MetaUri().AbsoluteUri;
            loader.leftEye = leftEye;
            loader.rightEye = rightEye;
        }

        /// <summary>
        /// Tour is null when loading failed, hence the null check; the GameObjects are destroyed
        /// either way.
        /// </summary>
        public void Dispose()
        {
            loader.Tour?.Dispose();
            UnityEngine.Object.Destroy(loader.gameObject);
            UnityEngine.Object.Destroy(leftEye.gameObject);
            UnityEngine.Object.Destroy(rightEye.gameObject);
        }

        /// <summary>
        /// Waiting on Error as well ends the loop as soon as a load fails instead of running into
        /// the 30 s limit of Frames.Until. The extra frame lets MonoBehaviours created by the load
        /// get Start before the assertions.
        /// </summary>
        private ITourObject Load()
        {
            Frames.Until(() => loader.Tour != null || loader.Error != null);
            Frames.Run(1);
            Assert.Null(loader.Error);
            return loader.Tour;
        }

        /// <summary>
        /// 40 frames (about 0.67 s) outlast the 30-frame fade of an immediate move measured in
        /// TourObjectTests, so the point has changed when the assertion runs.
        /// </summary>
        private void MoveImmediately(ITourObject tour, int point)
        {
            tour.TourPointImmediately.OnNext(tour.PointController.FindPoint(point));
            Frames.Run(40);
            Assert.Equal(point, tour.CurrentTourPoint.Id);
        }

        /// <summary>
        /// Eye materials hold their cubemap under shader property cubeA; the regular material
        /// checked elsewhere uses cubeB.
        /// </summary>
        private static Texture Cube(Material material) => material.GetTexture(Shader.PropertyToID("cubeA"));

        /// <summary>
        /// Rotate and pan sent before entering the dollhouse are expected to leave the orbit
        /// unchanged: right after entry it sits exactly at the computed distance and faces the
        /// model's centre. That distance is the circumscribed radius divided by sin 30 degrees,
        /// which is twice the radius, so a radius of 3 gives 6.
        /// </summary>
        [Fact]
        public void DollhouseOrbitsTexturedModelAndReturnsToCurrentPoint()
        {
            ITourObject tour = Load();
            var dollhouse = tour.GetModule<DollhouseModule>();
            MaterialController model = tour.GetModule<ModelModule>().MaterialController;
            Aabb bounds = tour.GetModule<ModelModule>().MeshBoundaries;

            dollhouse.RotateSpectator.OnNext(new Vector2(100, 0));
            dollhouse.Pan.OnNext(new Vector2(100, 0));
            var toDollhouse = dollhouse.ToDollhouse().AsTask();
            Frames.Until(() => toDollhouse.IsCompleted);

            Assert.True(dollhouse.IsInDollhouse);
            // The model gets textured on entry: the wall renderer's last shared material is named
            // "wall", and the first pixel of its _MainTex has red 200.
            MeshRenderer wall = model.UsualRenderers.First(r => r.name.StartsWith("wall/"));
            Material textured = wall.sharedMaterials.Last();
            Assert.Equal("wall", textured.name);
            Color wallColor = ((Texture2D)textured.GetTexture(Shader.PropertyToID("_MainTex"))).GetPixels()[0];
            Assert.Equal(200, wallColor.r * 255, 3f);
            // повторный вход в кукольном доме ничего не меняет
            Assert.True(dollhouse.ToDollhouse().AsTask().IsCompleted);
            Assert.Same(textured, wall.sharedMaterials.Last());
            Transform orbit = tour.RealSpectator.transform.parent;
            Assert.NotSame(tour.GetModule<RegularModule>().Spectator.transform, orbit);
            Vector3 center = bounds.GetCenterOfCircumscribedSphere();
            float distance = bounds.GetRadiusOfCircumscribedSphere() / Mathf.Sin(30 * Mathf.Deg2Rad);
            Assert.Equal(distance, Vector3.Distance(orbit.position, center), 3);
            // A dot product above 0.999 means the orbit faces the centre within about 2.6 degrees.
            Assert.True(Vector3.Dot(orbit.forward, (center - orbit.position).normalized) > 0.999f);

            Vector3 before = orbit.position;
            // Rotating moves the orbit around the centre without changing its distance from it.
            dollhouse.RotateSpectator.OnNext(new Vector2(300, 0));
            Assert.NotEqual(before, orbit.position);
            Assert.Equal(distance, Vector3.Distance(orbit.position, center), 3);
            before = orbit.position;
            // A pan of 100 moves the orbit exactly 1 unit. anchor is the centre shifted 1 unit
            // along -orbit.right, where the pan is expected to have carried the pivot. A hundred
            // zoom steps must stop between 2.5 and 3 units from it rather than reaching it.
            dollhouse.Pan.OnNext(new Vector2(100, 0));
            Assert.Equal(1f, Vector3.Distance(before, orbit.position), 3);
            Vector3 anchor = center - orbit.right;
            for (var i = 0; i < 100; i++)
            {
                dollhouse.Zoom.OnNext(1);
            }

            Assert.InRange(Vector3.Distance(orbit.position, anchor), 2.5f, 3f);

            // Leaving runs a transition. Once the state reports ToRegularEnd, the real spectator
            // is back under the regular spectator at the current point's position.
            dollhouse.ToRegular();
            Frames.Until(() => dollhouse.TransactionState.Value == DollhouseModule.DollhouseModuleTransactionState.ToRegularEnd);
            Assert.Same(tour.GetModule<RegularModule>().Spectator.transform, tour.RealSpectator.transform.parent);
            Assert.Equal(tour.CurrentTourPoint.Position, tour.RealSpectator.transform.position);
        }

        /// <summary>
        /// Colours follow SampleTour.AssertFace: kind 100 is the left eye's texture, 200 the right
        /// eye's and 0 the centre panorama. The expected values also show that the tour's face
        /// files are not in CubemapFace order: PositiveZ shows file 0, PositiveY file 2 and
        /// NegativeX file 5.
        /// </summary>
        [Fact]
        public void StereoAppliesEyeCubemapsAndFallsBackToCentre()
        {
            ITourObject tour = Load();
            var noStereo = new List<int>();
            // Collects ids of points that have no eye textures; only point 3 is expected.
            tour.GetModule<TrueBinocularModule>().NoBinocularTexturesAsObservable().Subscribe(noStereo.Add);
            Material left = leftEye.gameObject.GetComponentsInChildren<MeshRenderer>().Single().sharedMaterial;
            Material right = rightEye.gameObject.GetComponentsInChildren<MeshRenderer>().Single().sharedMaterial;
            SampleTour.AssertFace(Cube(left), CubemapFace.PositiveZ, 1, 0, 100);

            // Feeding point 2's position to RawPoint starts a smooth move, and 90 frames cover the
            // 90-frame move seen in TourObjectTests.
            tour.RawPoint.OnNext(tour.PointController.FindPoint(2).Position);
            Frames.Run(90);
            SampleTour.AssertFace(Cube(left), CubemapFace.NegativeX, 2, 5, 100);
            SampleTour.AssertFace(Cube(right), CubemapFace.NegativeX, 2, 5, 200);
            Assert.Equal(1f, left.GetFloat(Shader.PropertyToID("_Alpha")));

            // немедленный переход: глаза ждут затемнения 0.5 с, как центральная панорама
            tour.TourPointImmediately.OnNext(tour.PointController.FindPoint(3));
            // After 20 frames (about 0.33 s) the fade has not ended and the left eye still shows
            // point 2. After 20 more the switch is done, and because point 3 has no eye textures,
            // both eyes show its centre faces (kind 0).
            Frames.Run(20);
            SampleTour.AssertFace(Cube(left), CubemapFace.NegativeX, 2, 5, 100);
            Frames.Run(20);
            Assert.Equal(new[] { 3 }, noStereo);
            SampleTour.AssertFace(Cube(left), CubemapFace.PositiveY, 3, 2, 0);
            SampleTour.AssertFace(Cube(right), CubemapFace.PositiveY, 3, 2, 0);

            // отменённая загрузка текстур глаза не продолжается
            var provider = new DefaultBinocularTourAssetsProvider(SampleTour.Meta(), new DefaultAssetAccessor(), 1024);
            // A token created already cancelled gives a task that is cancelled at once, without a
            // frame being stepped.
            Assert.True(provider.GetTexturesForPointLeftEyeAsync(1, new CancellationToken(true)).AsTask().IsCanceled);
        }

        /// <summary>
        /// An empty IAnotherSource is enough. Registering it with AddAnotherSource is expected to
        /// silence tour music until it is removed.
        /// </summary>
        private class Video : IAnotherSource
        {
        }

        [Fact]
        public void AudioPlaysPointClipsWithTheirOptions()
        {
            ITourObject tour = Load();
            var audio = tour.GetModule<AudioModule>();
            AudioSource[] sources = UnityEngine.Object.FindObjectsOfType<AudioSource>();
            // Sources are told apart by volume: 0.8 belongs to music and 0.3 to voice, matching
            // the sample meta options checked in MetaTests.
            AudioSource music = sources.Single(s => Mathf.Approximately(s.volume, 0.8f));
            AudioSource voice = sources.Single(s => Mathf.Approximately(s.volume, 0.3f));
            Assert.True(music.isPlaying && voice.isPlaying);

            // клип 0.55 с: музыка повторяется после паузы 0.5 с, голос - нет
            Frames.Run(40);
            // After 40 frames (0.67 s) both 0.55 s clips have ended. After 70 frames (about 1.17
            // s) the music has restarted at 0.55 + 0.5 = 1.05 s, while the voice stays stopped.
            Assert.False(music.isPlaying || voice.isPlaying);
            Frames.Run(30);
            Assert.True(music.isPlaying);
            Assert.False(voice.isPlaying);

            // Mute is applied to sources that are already playing.
            audio.Mute = true;
            Assert.True(music.mute && voice.mute);

            // Point 2 has no audio in the sample meta, so music stops on arrival and stays off for
            // 100 more frames.
            MoveImmediately(tour, 2);
            Assert.False(music.isPlaying);
            Frames.Run(100);
            Assert.False(music.isPlaying);

            // Returning to point 1 restarts music within the call, without a frame. While the
            // video source is registered, even re-entering point 1 keeps it silent, and removing
            // the source resumes it.
            tour.TourPointImmediately.OnNext(tour.PointController.FindPoint(1));
            Assert.True(music.isPlaying);
            var video = new Video();
            audio.AddAnotherSource(video);
            Assert.False(music.isPlaying);
            tour.TourPointImmediately.OnNext(tour.PointController.FindPoint(1));
            Assert.False(music.isPlaying);
            audio.RemoveAnotherSource(video);
            Assert.True(music.isPlaying);

            // замена аудио по ключу уничтожает прежний источник
            var manager = new AudioSourcesManager(SampleTour.Meta().Audio, new DefaultAudioModuleAssetsProvider(new DefaultAssetAccessor()));
            // Result is read synchronously, so Play is expected to finish without frames. old ==
            // null relies on Unity object equality, which is true for a destroyed object;
            // AddTourAudio under the same key is expected to destroy the earlier source.
            AudioSource old = manager.Play("voice").AsTask().Result;
            manager.AddTourAudio("voice", SampleTour.Meta().Audio["music"], true);
            Assert.True(old == null);
            manager.Dispose();
        }

        /// <summary>
        /// Current reads the regular material's cubeB texture, where kind 250 marks a shadow
        /// texture. Choosing a shadow does not swap textures at once: the face stays kind 0 until a
        /// move, even a move to the same point 1.
        /// </summary>
        [Fact]
        public void ShadowVariantTexturesAreLoadedOnNextMove()
        {
            ITourObject tour = Load();
            Texture Current() => tour.GetModule<RegularModule>().matStrategy.RegularMaterial.GetTexture(Shader.PropertyToID("cubeB"));
            var shadows = SampleTour.Meta().Shadow.shadows;

            loader.ShadowController.ClickShadow("time", "night");
            SampleTour.AssertFace(Current(), CubemapFace.PositiveZ, 1, 0, 0);
            MoveImmediately(tour, 1);
            SampleTour.AssertFace(Current(), CubemapFace.PositiveZ, 1, 0, 250);

            // ClickShadow also has an overload taking the shadow object. Choosing the default "_"
            // and moving again brings back the plain texture.
            loader.ShadowController.ClickShadow("_", shadows["_"]);
            MoveImmediately(tour, 1);
            SampleTour.AssertFace(Current(), CubemapFace.PositiveZ, 1, 0, 0);

            // у точки 3 тень "night" заявлена, но текстур нет - берутся обычные
            loader.ShadowController.ClickShadow("night", shadows["night"]);
            MoveImmediately(tour, 3);
            SampleTour.AssertFace(Current(), CubemapFace.PositiveZ, 3, 0, 0);

            // из доступных первой идёт тень с меньшим числом различий; тень без мультименю не совпадает ни в чём
            Shadow Variant(string time, string light) =>
                new Shadow { multichoice = new Dictionary<string, string> { ["time"] = time, ["light"] = light } };
            // Worked ranking: the clicked choice is time night, light on. dim (night, off) differs
            // in one value, and plain, which has no multichoice, counts as differing in every
            // value. "_" (day, on) also differs in only one value but is not available, so dim
            // comes first.
            var controller = new ShadowController();
            controller.ChangeShadow(new ShadowInfo(new Dictionary<string, Shadow>
                { ["_"] = Variant("day", "on"), ["plain"] = new Shadow(), ["dim"] = Variant("night", "off") }, null, null));
            controller.ClickShadow("lit", Variant("night", "on"));
            controller.ChangeAvailableShadows(new[] { "plain", "dim" });
            Assert.Equal("dim", controller.CurrentShadow().First());
        }

        /// <summary>
        /// Subscriptions are made before Load so that the emission during loading is seen, and
        /// Single requires exactly one emission. Keys keep the order of the sample meta, as in
        /// MetaTests.
        /// </summary>
        [Fact]
        public void OverlaysAndActionsReachControllersSubscribers()
        {
            var overlays = new List<Dictionary<string, Overlay>>();
            var actions = new List<Dictionary<string, Action>>();
            loader.OverlayController.OverlaysAsObservable().Subscribe(overlays.Add);
            loader.ActionController.ActionsAsObservable().Subscribe(actions.Add);

            Load();

            Assert.Equal(new[] { "line", "area", "spot", "logo", "label" }, overlays.Single().Keys);
            Assert.Equal(7, actions.Single().Count);
            Assert.IsType<ActionGoto>(actions.Single()["go"]);
        }

        /// <summary>
        /// The handler collects error logs only while waiting and is removed before the asserts, so
        /// later tests, which run one at a time, do not add to this list. The logged message must
        /// name the missing path.
        /// </summary>
        [Fact]
        public void MissingMetaFailsWithLoggedErrorAndNoTour()
        {
            var errors = new List<string>();
            Application.LogCallback log = (message, _, type) =>
            {
                if (type == LogType.Error)
                {
                    errors.Add(message);
                }
            };
            Application.logMessageReceived += log;
            loader.metaUrl = SampleTour.MetaUri(SampleTour.Folder + "/missing").AbsoluteUri;

            Frames.Until(() => loader.Error != null);
            Application.logMessageReceived -= log;

            Assert.Null(loader.Tour);
            Assert.Contains(errors, e => e.Contains("missing/meta.json"));
        }
    }
}
