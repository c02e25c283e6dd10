// Стенд Unity: AudioClip с чередующимися по каналам сэмплами в памяти.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data;

        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        // Как в Unity: смещение в сэмплах на канал, запись за конец клипа продолжается с его начала
        public bool SetData(float[] data, int offsetSamples)
        {
            if (this.data.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < data.Length; i++)
            {
                this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            }

            return true;
        }
    }
}
