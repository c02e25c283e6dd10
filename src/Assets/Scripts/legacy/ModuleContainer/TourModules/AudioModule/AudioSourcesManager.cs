/*
 * Keeps one AudioSource per audio key, created on first use by loading the clip through the assets
 * provider. Play, Pause, SetVolume and PlayLoop all obtain the source through GetSource and
 * silently do nothing when the key is unknown or the clip fails to load. Looping is done in code:
 * each looping key holds a CancellationTokenSource, and Play, Pause, replacing the audio or
 * disposing cancels it. Mute applies to existing sources and to sources created later. Dispose
 * frees clips, destroys the source objects and cancels all loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Utils.TourMetaDataDeserializing;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Core.TourModules.AudioModule
{
    [PublicAPI]
    public class AudioSourcesManager : IDisposable
    {
        private readonly IAudioModuleAssetsProvider assets;
        /// <summary>
        /// Holds the dictionary reference it was given, so AudioModule and this manager see the
        /// same entries, including those added by AddTourAudio.
        /// </summary>
        private readonly Dictionary<string, TourAudio> tourAudio;
        private readonly Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();
        private Dictionary<string, CancellationTokenSource> cts = new Dictionary<string, CancellationTokenSource>();
        private bool mute;

        public AudioSourcesManager(Dictionary<string, TourAudio> tourAudio, IAudioModuleAssetsProvider assets)
        {
            this.tourAudio = tourAudio;
            this.assets = assets;
        }

        /// <summary>
        /// An existing key is left alone unless replace is true. Replacing frees the old clip,
        /// destroys its source and stops its loop, so the next GetSource loads the new clip.
        /// </summary>
        public void AddTourAudio(string key, TourAudio tourAudio, bool replace)
        {
            if (this.tourAudio.ContainsKey(key))
            {
                if (!replace) return;

                this.tourAudio[key] = tourAudio;
                if (sources.TryGetValue(key, out var source))
                {
                    assets.FreeClip(source.clip);
                    UnityEngine.Object.Destroy(source.gameObject);
                }

                CancelLooping(key);
                sources.Remove(key);

                return;
            }

            this.tourAudio.Add(key, tourAudio);
        }

        /// <summary>
        /// Two calls for the same key can both await the load, because the source is registered
        /// only after the clip arrives.
        /// </summary>
        private async UniTask<AudioSource> GetSource(string name)
        {
            if (sources.ContainsKey(name))
            {
                return sources[name];
            }

            if (!tourAudio.ContainsKey(name))
            {
                return null;
            }
            
            var audio = tourAudio[name];
            
            Debug.Log($"Create source and clip ({name})");

            var clip = await assets.GetClip(audio.Url);

            if (clip == null) return null;
            
            //Если за время загрузки клипа, добавили аудио уже и в источники, то берем его
            if (sources.ContainsKey(name))
            {
                // The clip loaded by this call is not needed, so it is handed back to the provider
                // before the existing source is returned.
                assets.FreeClip(clip);
                return sources[name];
            }
            
            // Each source lives on its own new GameObject, which is destroyed when the audio is
            // replaced or the manager is disposed.
            var source = new GameObject().AddComponent<AudioSource>();
            source.clip = clip;
            // Takes the current mute state, because the Mute setter only reaches sources that
            // already exist.
            source.mute = Mute;
            
            sources.Add(name, source);
            
            return source;
        }

        public IEnumerable<string> Clips => tourAudio.Select(pair => pair.Key);

        private static float TimeToFinish(AudioSource source)
        {
            return source.clip.length - source.time;
        }

        private void CancelLooping(string audioKey)
        {
            if (!cts.ContainsKey(audioKey)) return;
            cts[audioKey].Cancel();
            cts.Remove(audioKey);
        }

        /// <summary>
        /// Cancels any previous loop for the key first, so at most one loop wait exists per key.
        /// </summary>
        private CancellationToken CreateLooping(string audioKey)
        {
            CancelLooping(audioKey);
            var tokenSource = new CancellationTokenSource();
            cts.Add(audioKey, tokenSource);
            return tokenSource.Token;
        }

        /// <summary>
        /// Waits out the rest of the clip and then the pause in scaled game time, then calls itself
        /// again. With a 10 s clip at 4 s and a pause of 2, it waits 6 s and then 2 s. By then the
        /// clip has ended, so the next call starts it from the beginning.
        /// </summary>
        public async void PlayLoop(string audioKey, float pause = 0)
        {
            var source = await GetSource(audioKey);

            if (source == null) return;
            
            if (!source.isPlaying)
            {
                source.Play();
            }

            var token = CreateLooping(audioKey);
            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(TimeToFinish(source)), DelayType.DeltaTime, 
                    PlayerLoopTiming.Update, token);
                await UniTask.Delay(TimeSpan.FromSeconds(pause), DelayType.DeltaTime, 
                    PlayerLoopTiming.Update, token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation by Play, Pause, a replacement, a new loop or Dispose ends the
                // cycle.
                return;
            }

            PlayLoop(audioKey, pause);
        }

        public async UniTask<AudioSource> Play(string audioKey)
        {
            var source = await GetSource(audioKey);

            if (source == null) return null;

            // Cancels a running loop so that the clip plays through once and is not restarted.
            CancelLooping(audioKey);
            if (!source.isPlaying)
            {
                source.Play();
            }

            return source;
        }

        public async void Pause(string audioKey)
        {
            var source = await GetSource(audioKey);

            if (source == null) return;

            source.Pause();
            
            // Stops the loop as well, so the loop does not resume the paused clip.
            CancelLooping(audioKey);
        }

        public async void SetVolume(string audioKey, float volume)
        {
            var source = await GetSource(audioKey);

            if (source == null) return;

            // Volume is limited to 0..1, so 1.5 becomes 1.
            source.volume = Mathf.Clamp01(volume);
        }

        public bool Mute
        {
            get => mute;
            set
            {
                mute = value;
                foreach (var source in sources)
                {
                    source.Value.mute = value;
                }
            }
        }

        public void Dispose()
        {
            foreach (var source in sources.Values)
            {
                assets.FreeClip(source.clip);
                UnityEngine.Object.Destroy(source.gameObject);
            }
            sources.Clear();

            foreach (var tokenSource in cts.Values)
            {
                tokenSource.Cancel();
            }
            cts.Clear();
        }
    }
}
