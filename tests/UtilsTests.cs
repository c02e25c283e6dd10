/*
 * Runs xUnit tests against Unity code by stepping frames by hand through the Frames and FrameLoop
 * helpers. The tests check that a spectator's smooth moves end on time and stop when the object is
 * destroyed, and that the six cubemap faces land in order in the material together with its view
 * matrix. They also check that tour metadata and OBJ vertices share one space, and that the asset
 * accessor decodes text, textures and MP3 and throws for a missing file or an HTTP 404. Every test
 * shares one accessor field.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Core.DefaultBehaviours;
using Core.TourBuilder.Spectators;
using Core.TourModules.RegularModule;
using Core.Utils.ModelImport;
using Core.Utils.TourMetaDataDeserializing;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    public class UtilsTests
    {
        private readonly DefaultAssetAccessor accessor = new DefaultAssetAccessor();

        /// <summary>
        /// Runs frames until the task finishes, then returns its result. GetAwaiter().GetResult()
        /// rethrows the task's own exception, not an AggregateException, so Assert.Throws can match
        /// the exact type.
        /// </summary>
        private static T Await<T>(Task<T> task)
        {
            Frames.Until(() => task.IsCompleted);
            return task.GetAwaiter().GetResult();
        }

        [Fact]
        public void SmoothMoveEndsOnTargetAfterItsFramesAndCancelledOneStops()
        {
            FrameLoop.Step(0f);
            var spectator = new GameObject("Spectator").AddComponent<BaseSpectator>();
            Frames.Run(1);
            var target = new Vector3(3, 0, 4);
            Quaternion turn = Quaternion.Euler(0, 90, 0);

            Task move = spectator.TransformSmoothlyTo(target, turn, 1.5f).AsTask();
            // The move lasts 1.5 s and ends on exactly the 90th frame, so each run frame advances
            // 1/60 s. After 89 frames the spectator is still short of the target.
            Frames.Run(89);
            Assert.False(move.IsCompleted);
            Assert.NotEqual(target, spectator.Position);
            Frames.Run(1);
            Assert.True(move.IsCompletedSuccessfully);
            Assert.Equal(target, spectator.Position);
            Assert.True(turn == spectator.Rotation);

            move = spectator.MoveSmoothlyTo(Vector3.zero, 1.5f).AsTask();
            Frames.Run(45);
            Vector3 halfway = spectator.Position;
            // Destroying the GameObject partway through must cancel the move task and leave the
            // position where it stopped.
            UnityEngine.Object.Destroy(spectator.gameObject);
            Frames.Run(60);
            Assert.True(move.IsCanceled);
            Assert.Equal(halfway, spectator.transform.position);
            Assert.Equal(new Vector3(1.5f, 0, 2), halfway);
        }

        [Fact]
        public void CubemapTakesSixFacesInTourOrderAndSixNullsGiveNone()
        {
            var strategy = new RegularModuleMaterialStrategy();
            int cubeB = Shader.PropertyToID("cubeB");
            // Before any faces are applied, the material has no texture under cubeB.
            Assert.Null(strategy.RegularMaterial.GetTexture(cubeB));

            TourMetaData meta = SampleTour.Meta();
            // Loads the six face images of tour point 2 at size 1024, one at a time and in the
            // listed order.
            Texture2D[] faces = meta.GetCenterCubemapTexturesPaths(2, 1024).Select(uri => Await(accessor.Get(uri).AsTask())).ToArray();
            TourMetaData.TourPoint point = meta.Points[2];
            strategy.ApplyCubemap(faces, point.Position, point.Rotation);

            // Input index i is expected to become these faces in turn: Z, then Y, then X, each
            // positive before negative.
            CubemapFace[] order =
            {
                CubemapFace.PositiveZ, CubemapFace.NegativeZ, CubemapFace.PositiveY,
                CubemapFace.NegativeY, CubemapFace.PositiveX, CubemapFace.NegativeX
            };
            for (var i = 0; i < 6; i++)
            {
                SampleTour.AssertFace(strategy.RegularMaterial.GetTexture(cubeB), order[i], 2, i, 0);
            }

            // мировое направление взгляда панорамы становится "вперёд" её кубмапы
            Matrix4x4 toCube = strategy.RegularMaterial.GetMatrix(Shader.PropertyToID("mxB"));
            // Unity's Vector3 == compares with a small tolerance, so floating-point error in the
            // matrix does not fail the test.
            Assert.True(toCube.MultiplyPoint(point.Position + point.Rotation * Vector3.forward) == Vector3.forward);
            strategy.Dispose();
        }

        [Fact]
        public void MetaPositionRotationAndObjVertexLandInSameUnitySpace()
        {
            // Builds the token array the OBJ importer gets for a "v x y z" line, so the vertex
            // goes through the importer's own axis conversion.
            Vector3 Obj(string v) => ObjImportUtils.GetVector3(("v " + v).Split(' '));
            var metaPosition = new JsonTourMetaData.VelvovexVector3 { 1, 2, 3 };
            // 90° вокруг Y в правой системе тура переводит +X в -Z
            Quaternion metaRotation = new JsonTourMetaData.VelvovexQuaternion { 0, 0.7071068, 0, 0.7071068 };

            // The same numbers read as a tour position and as an OBJ vertex must give the same
            // Unity vector.
            Assert.Equal(Obj("1 2 3"), metaPosition.Get());
            Assert.True(metaRotation * Obj("1 0 0") == Obj("0 0 -1"));
        }

        [Fact]
        public void AccessorDecodesTextTextureAndMp3()
        {
            Uri tour = SampleTour.MetaUri();

            // Casting to IAccessor<string> picks text decoding, so one accessor serves several
            // asset types for the same URI.
            Assert.Contains("Sample tour", Await(((IAccessor<string>)accessor).Get(tour).AsTask()));
            Texture2D wall = Await(accessor.Get(new Uri(tour, "footage/wall.jpg")).AsTask());
            Assert.Equal((8, 8, TextureWrapMode.Clamp), (wall.width, wall.height, wall.wrapMode));
            // The first pixel's red channel, scaled back to 0–255, must be 200 within 3.
            Assert.Equal(200, wall.GetPixels()[0].r * 255, 3f);
            AudioClip clip = Await(((IAccessor<AudioClip>)accessor).Get(new Uri(tour, "audio/tone.mp3")).AsTask());
            Assert.Equal((1, 44100), (clip.channels, clip.frequency));
            // The clip must be mono at 44100 Hz and 0.55 s long to two decimals.
            Assert.Equal(0.55f, clip.length, 2);
        }

        [Fact]
        public void AccessorThrowsForMissingFileAndHttpError()
        {
            FrameLoop.Step(0f);
            var missing = new Uri(SampleTour.MetaUri(), "missing.jpg");
            Assert.ThrowsAny<Exception>(() => Await(accessor.Get(missing).AsTask()));
            Assert.ThrowsAny<Exception>(() => Await(((IAccessor<string>)accessor).Get(missing).AsTask()));
            // Only the audio path is required to throw FileNotFoundException. The texture and text
            // paths may throw any exception.
            Assert.Throws<FileNotFoundException>(() => Await(((IAccessor<AudioClip>)accessor).Get(missing).AsTask()));

            // сервер на этой машине отвечает 404 на любой запрос
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // Accepts one connection, reads request lines up to the blank line that ends the
            // headers, then sends an empty 404 response.
            server.AcceptTcpClientAsync().ContinueWith(accepted =>
            {
                using TcpClient client = accepted.Result;
                using var reader = new StreamReader(client.GetStream());
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }

                client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            });
            // Port 0 lets the system pick a free port, and LocalEndpoint gives the real port once
            // the listener has started.
            string prefix = $"http://{server.LocalEndpoint}/";

            var error = Assert.ThrowsAny<Exception>(() => Await(((IAccessor<string>)accessor).Get(new Uri(prefix + "meta.json")).AsTask()));
            // The accessor's error must carry the HTTP status code in its message.
            Assert.Contains("404", error.Message);
            server.Stop();
        }
    }
}
