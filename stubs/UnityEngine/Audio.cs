// Stand-in for UnityEngine.AudioSource and AudioClip: Play marks the source playing; no sound is made.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool loop, mute;
        /// <summary>True from Play until Stop when there was a clip to play.</summary>
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }
}
