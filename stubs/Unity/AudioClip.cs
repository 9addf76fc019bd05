// Stand-in for UnityEngine.AudioClip: PCM samples held in memory.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _data = Array.Empty<float>();

        public int samples { get; private set; }
        public int channels { get; private set; }

        /// <summary>
        /// The frequency and stream arguments are ignored here, while Unity keeps the frequency on
        /// the clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                _data = new float[lengthSamples * channels],
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }
}
