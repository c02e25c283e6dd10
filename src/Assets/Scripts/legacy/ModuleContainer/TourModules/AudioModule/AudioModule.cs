/*
 * Plays the audio that belongs to each tour point. GetInterruption stores the point's options, or
 * clears them and pauses all clips when the point has none. It starts the point's clips only while
 * no other audio source is registered. Registering the first other source pauses everything, and
 * removing the last one restarts the current point's audio. Each clip's loop, pause and volume
 * come from the point's options, then the tour-wide options, then fixed defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.TourBuilder;
using Core.Utils.TourMetaDataDeserializing;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;

namespace Core.TourModules.AudioModule
{
    public partial class AudioModule : IInterruptorModule
    {
        private readonly AudioSourcesManager audioManager;
        private readonly Dictionary<string, TourAudio> tourAudio;
        /// <summary>
        /// Null when the current point has no audio. AnotherSourceChanged checks this to decide
        /// whether there is anything to resume.
        /// </summary>
        private Dictionary<string, TourAudioOptions?> currentOptions;

        [PublicAPI]
        public bool Mute
        {
            get => audioManager.Mute;
            set => audioManager.Mute = value;
        }
        
        /// <summary>
        /// Point value first, then tour value, then constant. A point entry with a null loop but a
        /// tour option of true gives true. The indexer is used directly, so the key is expected to
        /// be present in currentOptions.
        /// </summary>
        private bool LoopOption(string audioKey) => currentOptions?[audioKey]?.loop ?? tourAudio[audioKey].options.loop ?? false;
        
        private float PauseOption(string audioKey) => currentOptions?[audioKey]?.pause ?? tourAudio[audioKey].options.pause ?? 0;
        
        private float VolumeOption(string audioKey) => currentOptions?[audioKey]?.volume ?? tourAudio[audioKey].options.volume ?? 1;

        public void Bind(ITourComposition composition)
        {
            
        }

        public async UniTask GetInterruption(TourPoint point, CancellationToken cancellationToken)
        {
            if (!point.HasAudio)
            {
                currentOptions = null;
                PauseAll();
                return;
            }

            currentOptions = point.AudioOptions;
            
            // Options are still stored while another source is active, so the removal of the last
            // source in AnotherSourceChanged can start them later.
            if (anotherSources.Count == 0)
            {
                PlayAudioInPoint();
            }
        }

        private void PauseAll()
        {
            foreach (var name in audioManager.Clips)
            {
                audioManager.Pause(name);
            }
        }

        private void PlayAudioInPoint()
        {
            // Clips known to the tour but not listed for this point are paused, so audio from the
            // previous point does not carry over.
            foreach (var name in audioManager.Clips.Where(name => !currentOptions.ContainsKey(name)))
            {
                audioManager.Pause(name);
            }

            foreach (var options in currentOptions)
            {
                string name = options.Key;
                
                // The manager calls are fire-and-forget, so volume and play requests may finish
                // only after the clip has loaded.
                audioManager.SetVolume(name, VolumeOption(name));

                if (LoopOption(name))
                {
                    audioManager.PlayLoop(name, PauseOption(name));
                    continue;
                }

                audioManager.Play(name);
            }
        }

        /// <summary>
        /// Holds other audio producers that suppress point audio while any of them is registered.
        /// Adding the same instance twice is ignored.
        /// </summary>
        private readonly List<IAnotherSource> anotherSources = new List<IAnotherSource>();
        
        // ReSharper disable once UnusedMember.Global
        public void AddAnotherSource(IAnotherSource add) => AnotherSourceChanged(add, null);
        // ReSharper disable once UnusedMember.Global
        public void RemoveAnotherSource(IAnotherSource remove) => AnotherSourceChanged(null, remove);

        private void AnotherSourceChanged(IAnotherSource add, IAnotherSource remove)
        {
            // Read before the change, so that only the transitions from none to some and from some
            // to none trigger a pause or a resume.
            var hadAnotherSources = anotherSources.Count > 0;

            if (add is { } && !anotherSources.Contains(add))
            {
                anotherSources.Add(add);
            }

            if (remove is { })
            {
                anotherSources.Remove(remove);
            }

            // With no point audio active, only the list is updated.
            if (currentOptions is null)
            {
                return;
            }

            var hasAnotherSources = anotherSources.Count > 0;
            
            // Adding a second source, or removing one while others remain, does not change
            // playback.
            if (hadAnotherSources == hasAnotherSources)
            {
                return;
            }

            if (hasAnotherSources)
            {
                PauseAll();
            }
            else
            {
                PlayAudioInPoint();
            }
            
        }
        
        public AudioModule(Dictionary<string, TourAudio> tourAudio, IAudioModuleAssetsProvider assets)
        {
            this.audioManager = new AudioSourcesManager(tourAudio, assets);
            this.tourAudio = tourAudio;
        }
        
        public void Dispose()
        {
            audioManager?.Dispose();
        }
    }
}
