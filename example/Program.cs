// Хост примера: делает то, что в приложении делает Unity, — создаёт объекты сцены и крутит цикл кадров
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Core;
using UnityEngine;

string metaPath = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "tour", "meta.json");

var loader = new GameObject("Tour").AddComponent<TourLoader>();
// TourLoader parses metaUrl with new Uri, so the local path is passed as its absolute file URI.
loader.metaUrl = new Uri(metaPath).AbsoluteUri;
loader.leftEye = new GameObject("LeftEye").transform;
loader.rightEye = new GameObject("RightEye").transform;

var clock = Stopwatch.StartNew();
// Steps simulated 1/60 s frames until the tour is built, loading fails, or 60 s of real time pass.
// TourLoader.Start and its await continuations run inside these steps.
while (loader.Tour == null && loader.Error == null && clock.Elapsed < TimeSpan.FromSeconds(60))
{
    FrameLoop.Step(1f / 60f);
    Thread.Sleep(1);
}

if (loader.Tour == null)
{
    Console.WriteLine($"Tour failed: {loader.Error?.Message ?? "timed out"}");
    return 1;
}

foreach (var (id, position) in loader.Tour.PointController.PointsPosition)
{
    Console.WriteLine($"Point {id} at {position}");
}

Console.WriteLine($"Current point: {loader.Tour.CurrentTourPoint}");
return 0;
