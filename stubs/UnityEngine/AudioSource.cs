// Стенд Unity: AudioSource; время воспроизведения идёт вместе с кадрами цикла.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> playing = new List<AudioSource>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public float time { get; set; }
        public bool isPlaying => playing.Contains(this);

        /// <summary>
        /// Unlike Unity, where a source without a clip never reports playing, here isPlaying turns
        /// true and clears only at the next Advance.
        /// </summary>
        public void Play()
        {
            if (!isPlaying)
            {
                playing.Add(this);
            }
        }

        public void Pause() => playing.Remove(this);

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            playing.Remove(this);
        }

        // Как в Unity: дойдя до конца клипа, источник останавливается и время сбрасывается
        internal static void Advance(float deltaTime)
        {
            foreach (var source in playing.ToArray())
            {
                source.time += deltaTime;
                if (source.clip == null || source.time >= source.clip.length)
                {
                    source.time = 0f;
                    playing.Remove(source);
                }
            }
        }
    }
}
