// Stand-in for UnityEngine.AudioSource and AudioClip: Play records the clip and a play count; no sound is made.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool loop, mute;
        /// <summary>Stand-in only: how many times Play ran, and the clip it last played.</summary>
        public int playCount;
        public AudioClip lastPlayed;
        /// <summary>True from Play until Stop when there was a clip to play.</summary>
        public bool isPlaying { get; private set; }
        public void Play() { playCount++; lastPlayed = clip; isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }
}
