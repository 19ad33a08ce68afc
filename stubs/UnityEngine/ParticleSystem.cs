// Stand-in for UnityEngine.ParticleSystem: keeps play state, emission switch and playback speed; emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>A view on the system's emission settings: changes through a copy reach the system, as in Unity.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem s) { system = s; }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }

        bool emissionEnabled = true, playing = true;
        public float playbackSpeed = 1f;
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool isPlaying { get { return playing; } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
    }
}
