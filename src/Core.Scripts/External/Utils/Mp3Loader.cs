/*
 * Decodes an MP3 from a local file or an HTTP URL into an AudioClip, synchronously. The whole file
 * is read into memory, NLayer decodes it into one growing list of interleaved float samples, and
 * the clip is created and filled in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using NLayer;
using UnityEngine;

namespace Core.Utils
{
    public static class Mp3Loader
    {
        private static readonly HttpClient client = new HttpClient();

        public static AudioClip Load(string url, string name)
        {
            var uri = new Uri(url);

            // Локальный файл читаем с диска, остальное скачиваем
            byte[] bytes = uri.IsFile
                ? File.ReadAllBytes(uri.LocalPath)
                : client.GetByteArrayAsync(uri).GetAwaiter().GetResult();

            using (var mpeg = new MpegFile(new MemoryStream(bytes)))
            {
                int channels = mpeg.Channels;
                var samples = new List<float>();
                // Sized to hold one second of interleaved samples per read.
                var buffer = new float[mpeg.SampleRate * channels];
                int read;
                while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }

                // Сэмплы чередуются по каналам, как ждёт AudioClip.SetData
                AudioClip clip = AudioClip.Create(name ?? Path.GetFileNameWithoutExtension(uri.LocalPath),
                    samples.Count / channels, channels, mpeg.SampleRate, false);
                clip.SetData(samples.ToArray(), 0);
                return clip;
            }
        }
    }
}
