using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Core;
using Core.DefaultBehaviours;
using Core.TourBuilder;
using Core.TourModules.RegularModule;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    // Кадры стенда: 1/60 с; ожидание с пределом в реальном времени (разбор OBJ идёт в пуле потоков).
    // Кадр ставит контекст цикла на поток теста: тест делает кадр до асинхронного кода проекта,
    // иначе его продолжения уйдут в контекст xunit. В конструкторе теста кадров нет: там контекст утёк бы в xunit.
    internal static class Frames
    {
        /// <summary>
        /// One frame is 1/60 s, so frame counts in the tests read as seconds: 30 frames is 0.5 s
        /// and 40 frames is about 0.67 s.
        /// </summary>
        public const float Delta = 1f / 60f;

        public static void Run(int count)
        {
            for (var i = 0; i < count; i++)
            {
                FrameLoop.Step(Delta);
            }
        }

        /// <summary>
        /// Returns how many frames were stepped. If done() is already true, it returns 0 and steps
        /// no frame.
        /// </summary>
        public static int Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            var frames = 0;
            while (!done())
            {
                // The limit is in real time, not in frames, because the awaited work may run in
                // the thread pool while frames spin.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "не дождались");
                FrameLoop.Step(Delta);
                frames++;
                // Every 100 frames the thread gives up 1 ms, so the loop does not hold the CPU
                // while waiting on pool work.
                if (frames % 100 == 0)
                {
                    Thread.Sleep(1);
                }
            }

            return frames;
        }
    }

    internal static class SampleTour
    {
        public static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "tour");

        public static Uri MetaUri(string folder = null) => new Uri("file://" + Path.Combine(folder ?? Folder, "meta.json"));

        /// <summary>
        /// Floors without a title are named by the lambda; MetaTests expects "Floor 2".
        /// </summary>
        public static TourMetaData Meta(string folder = null) =>
            TourMetaDataDeserializer.Execute(File.ReadAllText(MetaUri(folder).LocalPath), "en", id => $"Floor {id}", MetaUri(folder));

        // Тур через TourBuilder с Default*-провайдерами, как его собирает программа
        public static ITourObject Build(IStartPoint start = null, string folder = null, float teleportationDistance = 4.5f)
        {
            // A zero-length frame puts the loop context on the test thread before any async
            // project code, without moving time.
            FrameLoop.Step(0f);
            TourMetaData meta = Meta(folder);
            var accessor = new DefaultAssetAccessor();
            var build = TourBuilder.TourBuilder.Build(new DefaultTourDetailsProvider(meta),
                new DefaultTourAssetsProvider(meta, accessor, accessor, 1024),
                new DefaultTourEnviroment(new GameObject("Tour").transform), composition =>
                {
                    var regular = composition.GetModule<RegularModule>();
                    // A fixed move duration, whatever the distance, lets tests count frames for a
                    // move.
                    regular.MoveDurationFromDistanceInSec = _ => TourObjectConstants.TransactionDuration;
                    regular.TeleportationDistance = teleportationDistance;
                }, default, start ?? new SkyboxPoint(meta.StartTourPointId, meta.StartTourPointRotation)).AsTask();
            Frames.Until(() => build.IsCompleted);
            // следующий кадр: новые MonoBehaviour получают Start, как в Unity
            Frames.Run(1);
            return build.Result;
        }

        // Цвет грани тура: (40 * точка, 40 * грань, вид), вид 0 - центр, 100 - левый, 200 - правый, 250 - тень
        public static void AssertFace(Texture texture, CubemapFace face, int point, int index, int kind)
        {
            Color pixel = ((Cubemap)texture).GetPixels(face)[0];
            Assert.Equal(40 * point, pixel.r * 255, 3f);
            Assert.Equal(40 * index, pixel.g * 255, 3f);
            Assert.Equal(kind, pixel.b * 255, 3f);
        }
    }
}
