// Stand-in for UnityEngine.AudioSource: there is no sound device, so it keeps what it was asked to play.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public List<AudioClip> PlayedClips { get; } = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip)
        {
            PlayedClips.Add(clip);
        }
    }
}
