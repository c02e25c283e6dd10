/*
 * Builds the sample tour through SampleTour.Build and checks where the spectator ends up after
 * each kind of move request and how long the move takes. Build also subscribes to Processing and
 * records every value in processing. FramesOfMove steps frames until the latest value is false and
 * returns the count, so the tests read durations from it: 90 frames (1.5 s) for a smooth move and
 * 30 (0.5 s) for a faded jump. Dispose disposes the tour of the test if one was built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.TourBuilder;
using Core.TourModules;
using Core.TourModules.ModelModule;
using Core.TourModules.RegularModule;
using Core.Utils.ModelImport;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    public class TourObjectTests : IDisposable
    {
        /// <summary>
        /// Positions of sample points 1, 2 and 3; p2 matches MetaTests. Points 1 and 2 are 4 units
        /// apart, below the TeleportationDistance of 4.5 that SampleTour.Build sets.
        /// </summary>
        private static readonly Vector3 p1 = new Vector3(-1, 1.5f, 2);
        private static readonly Vector3 p2 = new Vector3(-5, 1.5f, 2);
        private static readonly Vector3 p3 = new Vector3(-3, 4.5f, 2);

        private ITourObject tour;
        /// <summary>
        /// The first entry is the value Processing holds at subscription:
        /// MoveTowardsTakesPasswayAlongDirectionOnly expects exactly [false] when no move starts.
        /// </summary>
        private readonly List<bool> processing = new List<bool>();

        public void Dispose() => tour?.Dispose();

        private ITourObject Build(IStartPoint start = null, string folder = null)
        {
            tour = SampleTour.Build(start, folder);
            tour.Processing.Subscribe(processing.Add);
            return tour;
        }

        private SimpleRegularSpectator Spectator => tour.GetModule<RegularModule>().Spectator;

        /// <summary>
        /// Counts from the current frame, so it measures only what is left of a move already
        /// started: RawPointMovesSmoothlyToNearPassway runs 45 frames first and expects 90 - 45. If
        /// the last value is already false, it returns 0.
        /// </summary>
        private int FramesOfMove() => Frames.Until(() => !processing.Last());

        /// <summary>
        /// Point 1's start texture on cubeB shows face files 0 and 5 with kind 0, the centre
        /// panorama.
        /// </summary>
        [Fact]
        public void BuildStartsAtStartPointWithItsTexturesModelAndViewer()
        {
            Build();

            Assert.Equal(1, tour.CurrentTourPoint.Id);
            Texture cube = tour.GetModule<RegularModule>().matStrategy.RegularMaterial.GetTexture(Shader.PropertyToID("cubeB"));
            SampleTour.AssertFace(cube, CubemapFace.PositiveZ, 1, 0, 0);
            SampleTour.AssertFace(cube, CubemapFace.NegativeX, 1, 5, 0);

            MaterialController model = tour.GetModule<ModelModule>().MaterialController;
            // Usual renderers are named material/group and sorted here; fake objects get their own
            // renderer list.
            Assert.Equal(new[] { "floor/room1_floor", "floor/room2_floor", "wall/room1_floor", "wall/room1_walls", "wall/room2_walls" },
                model.UsualRenderers.Select(r => r.name).OrderBy(n => n));
            Assert.Equal(new[] { "window_fake", "Wrap (_fake)" }, model.FakesRenderers.Select(r => r.name));
            Assert.All(model.UsualRenderers, r => Assert.Equal("TourMesh", r.transform.parent.name));
            Mesh walls = model.UsualRenderers.Single(r => r.name == "wall/room1_walls").GetComponent<MeshFilter>().mesh;
            // 24 triangle indices mean 8 triangles for the room1_walls mesh.
            Assert.Equal(8 * 3, walls.triangles.Length);
            // v/vt/vn: координата текстуры - второе число тройки
            Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) }, walls.uv.Take(3));

            // разбор по строкам читает тот же файл так же, и файл из одних вершин
            string[] lines = File.ReadAllLines(Path.Combine(SampleTour.Folder, "footage", "model.obj"));
#pragma warning disable CS0618
            var (objects, _) = ObjParser.ParseObjects(lines);
            Assert.Equal(16, ObjParser.ParseObjects(lines.Where(l => l.StartsWith("v ")).ToArray()).Item2.Vertex.Count);
#pragma warning restore CS0618
            // The line parser keeps objects in file order as material/group, and "/window_fake"
            // has an empty material. The first polygon of the first object carries vt indices 1 to
            // 4.
            Assert.Equal(new[] { "wall/room1_walls", "floor/room1_floor", "wall/room1_floor", "wall/room2_walls", "floor/room2_floor", "/window_fake" },
                objects.Select(o => $"{o.MaterialName}/{o.ObjectGroup}"));
            Assert.Equal(new[] { 1, 2, 3, 4 }, objects[0].Polygons.Peek().Vt);

            // The real spectator is parented to the regular spectator at point 1, with the start
            // rotation from meta.
            Assert.Same(Spectator.transform, tour.RealSpectator.transform.parent);
            Assert.Equal(p1, tour.RealSpectator.transform.position);
            Assert.Equal(SampleTour.Meta().StartTourPointRotation, Spectator.Rotation);
        }

        /// <summary>
        /// The start position p3 + up is 1 unit from p3 and about 4.47 from both p1 and p2, so
        /// point 3 is chosen and the spectator snaps to p3 itself.
        /// </summary>
        [Fact]
        public void KeepPositionStartsAtNearestPoint()
        {
            Build(new StartPointKeepPosition(p3 + Vector3.up, Quaternion.identity));

            Assert.Equal(3, tour.CurrentTourPoint.Id);
            Assert.Equal(p3, tour.RealSpectator.transform.position);
        }

        /// <summary>
        /// The target (-4.7, 0.1, 2) is nearest p2, a passway of point 1. After 45 of the 90 frames
        /// the spectator is about midway, 2 units from each point, so both distances exceed 0.5.
        /// </summary>
        [Fact]
        public void RawPointMovesSmoothlyToNearPassway()
        {
            Build();

            tour.RawPoint.OnNext(p2 + new Vector3(0.3f, -1.4f, 0));
            Frames.Run(45);
            Assert.True(Vector3.Distance(Spectator.Position, p1) > 0.5f && Vector3.Distance(Spectator.Position, p2) > 0.5f);

            Assert.Equal(90 - 45, FramesOfMove());
            Assert.Equal(2, tour.CurrentTourPoint.Id);
            Assert.Equal(p2, Spectator.Position);

            // дальше TeleportationDistance - сразу, после затемнения
            tour.GetModule<RegularModule>().TeleportationDistance = 1f;
            // With TeleportationDistance 1, the 4-unit move no longer glides: the position stays
            // at p2 for 29 frames and jumps on the 30th, when the 0.5 s fade ends.
            tour.RawPoint.OnNext(p1);
            Frames.Run(29);
            Assert.Equal(p2, Spectator.Position);
            Frames.Run(1);
            Assert.Equal(p1, Spectator.Position);
        }

        [Fact]
        public void RawPointImmediatelySkipsPointsBehindGeometry()
        {
            Build();

            // точка 3 ближе, но её закрывает потолок первой комнаты
            tour.RawPointImmediately.OnNext(new Vector3(-3.5f, 5.5f, 2));
            // Distances from (-3.5, 5.5, 2) are about 1.12 to p3, 4.27 to p2 and 4.72 to p1. With
            // point 3 excluded, p2 comes next and is reached by a 30-frame faded jump.
            Assert.Equal(30, FramesOfMove());

            Assert.Equal(2, tour.CurrentTourPoint.Id);
            Assert.Equal(p2, tour.RealSpectator.transform.position);
        }

        /// <summary>
        /// (-1, 2) equals point 1's x and z, yet point 3 is expected, so only points on floor 2
        /// (point 3's floor in MetaTests) are candidates.
        /// </summary>
        [Fact]
        public void RawPoint2DMovesToNearestPointOfFloor()
        {
            Build();

            tour.RawPoint2D.OnNext(new IndirectPoint { position = new Vector2(-1, 2), floorId = 2 });

            Assert.Equal(90, FramesOfMove());
            Assert.Equal(3, tour.CurrentTourPoint.Id);
            Assert.Equal(p3, Spectator.Position);
        }

        /// <summary>
        /// Point 1's only passway, point 2, lies 4 units along -x. Vector3.right therefore finds
        /// nothing and Processing keeps its single false, while left + up still selects point 2
        /// despite its vertical part.
        /// </summary>
        [Fact]
        public void MoveTowardsTakesPasswayAlongDirectionOnly()
        {
            Build();

            tour.MoveTowards.OnNext(Vector3.right);
            Assert.Equal(new[] { false }, processing);

            tour.MoveTowards.OnNext(Vector3.left + Vector3.up);
            Assert.Equal(90, FramesOfMove());
            Assert.Equal(2, tour.CurrentTourPoint.Id);

            // у точки без переходов направление оставляет её текущей
            var alone = new TourPoint(Quaternion.identity, p1, 1, new int[0], 1, "", new string[0]);
            // A controller holding one point with no passways returns that point for any
            // direction.
            Assert.Equal(1, new TourPointController(new[] { alone }, 1).FindNearestAlongTheVector(Vector3.left).Id);
        }

        /// <summary>
        /// An immediate move fades in, moves and fades out over 30 frames. The second jump is
        /// interrupted 10 frames into its fade by a smooth RawPoint move, which ends the fade with
        /// a fade out, so the recorded flags are in, out, in, out.
        /// </summary>
        [Fact]
        public void TourPointImmediatelyMovesAtOnceAfterFade()
        {
            Build();
            var fadeIns = new List<bool>();
            tour.GetModule<RegularModule>().FadeRequestEvent += request => fadeIns.Add(request.IsFadeIn);

            tour.TourPointImmediately.OnNext(tour.PointController.FindPoint(3));

            Assert.Equal(30, FramesOfMove());
            Assert.Equal(3, tour.CurrentTourPoint.Id);
            Assert.Equal(p3, Spectator.Position);

            // плавный переход, начатый во время затемнения, снимает его
            tour.TourPointImmediately.OnNext(tour.PointController.FindPoint(1));
            Frames.Run(10);
            tour.RawPoint.OnNext(p2);
            FramesOfMove();
            Assert.Equal(2, tour.CurrentTourPoint.Id);
            Assert.Equal(new[] { true, false, true, false }, fadeIns);
        }

        /// <summary>
        /// After the 90-frame move, the view turns to look over 0.5 s: it is still unfinished after
        /// 15 frames and equal to look after 30.
        /// </summary>
        [Fact]
        public void TargetPointTurnsViewAfterArriving()
        {
            Build();
            Quaternion look = Quaternion.Euler(0, 45, 0);

            tour.TargetPoint.OnNext(new TargetPoint(tour.PointController.FindPoint(2), look, 0.5f));

            Assert.Equal(90, FramesOfMove());
            Assert.Equal(2, tour.CurrentTourPoint.Id);
            Frames.Run(15);
            Assert.NotEqual(look, Spectator.Rotation);
            Frames.Run(15);
            Assert.Equal(look, Spectator.Rotation);
        }

        /// <summary>
        /// Works on a copy of the sample tour in a fresh temp folder, so deleting one face file of
        /// point 2 (2-3.jpg at size 1024) leaves the shared sample intact. The move to point 2 is
        /// reported through SkipTransactionObservable, the spectator stays at p1, and Processing
        /// goes true and back to false.
        /// </summary>
        [Fact]
        public void PointWithMissingTexturesIsSkipped()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tour-" + Guid.NewGuid());
            foreach (string file in Directory.EnumerateFiles(SampleTour.Folder, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(folder, Path.GetRelativePath(SampleTour.Folder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            File.Delete(Path.Combine(folder, "footage", "1024", "2-3.jpg"));
            Build(folder: folder);
            var skipped = new List<int>();
            tour.SkipTransactionObservable.Subscribe(point => skipped.Add(point.Id));

            tour.RawPoint.OnNext(p2);
            Frames.Run(100);

            Assert.Equal(new[] { 2 }, skipped);
            Assert.Equal(1, tour.CurrentTourPoint.Id);
            Assert.Equal(p1, Spectator.Position);
            Assert.Equal(new[] { false, true, false }, processing);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A RawPoint2D request made 30 frames into a smooth move replaces it. FramesOfMove counts
        /// a full 90 frames from the second request, Processing shows a single true between falses,
        /// and the cancellation is not reported on ErrorObservable.
        /// </summary>
        [Fact]
        public void NewMoveCancelsMoveInProgress()
        {
            Build();
            var errors = new List<Exception>();
            tour.ErrorObservable.Subscribe(errors.Add);

            tour.RawPoint.OnNext(p2);
            Frames.Run(30);
            Assert.True(processing.Last());
            tour.RawPoint2D.OnNext(new IndirectPoint { position = new Vector2(-3, 2), floorId = 2 });

            Assert.Equal(90, FramesOfMove());
            Assert.Equal(3, tour.CurrentTourPoint.Id);
            Assert.Equal(p3, Spectator.Position);
            Assert.Equal(new[] { false, true, false }, processing);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Worked numbers: the start yaw is 315 degrees (-45), and x input 100 turns it to 305, so
        /// one unit is 0.1 degree, with x reducing yaw. y input 1000 would add 100 degrees of pitch
        /// but stops at 60. From identity, -100 gives -10 (350), and a further -1000 stops at -60
        /// (300).
        /// </summary>
        [Fact]
        public void RotateSpectatorKeepsPitchWithinLimits()
        {
            Build();
            var regular = tour.GetModule<RegularModule>();

            regular.RotateSpectator.OnNext(new Vector2(100, 0));
            Assert.Equal(305f, Spectator.Rotation.eulerAngles.y, 3);

            regular.RotateSpectator.OnNext(new Vector2(0, 1000));
            Assert.Equal(60f, Spectator.Rotation.eulerAngles.x, 3);

            regular.SetRotationSpectator(Quaternion.identity);
            regular.RotateSpectator.OnNext(new Vector2(0, -100));
            Assert.Equal(350f, Spectator.Rotation.eulerAngles.x, 3);
            regular.RotateSpectator.OnNext(new Vector2(0, -1000));
            Assert.Equal(300f, Spectator.Rotation.eulerAngles.x, 3);
        }

        /// <summary>
        /// Collects the spectators, the regular material, the model renderers and their meshes,
        /// then checks that each compares equal to null after Dispose, as Unity object equality
        /// does for destroyed objects. tour is cleared so that the class Dispose does not dispose
        /// it again.
        /// </summary>
        [Fact]
        public void DisposeDestroysWhatWasCreated()
        {
            Build();
            var created = new List<UnityEngine.Object> { tour.RealSpectator, Spectator, tour.GetModule<RegularModule>().matStrategy.RegularMaterial };
            MaterialController model = tour.GetModule<ModelModule>().MaterialController;
            created.AddRange(model.UsualRenderers.Concat(model.FakesRenderers));
            created.AddRange(model.UsualRenderers.Select(r => r.GetComponent<MeshFilter>().mesh));

            tour.Dispose();

            Assert.All(created, o => Assert.True(o == null, o.name));
            tour = null;
        }
    }
}
