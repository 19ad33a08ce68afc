// Stand-in for UnityEngine.Time: frame clock advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Scaled seconds since start (sum of scaled frame steps).</summary>
        public static float time { get; internal set; }
        /// <summary>Scaled seconds of the current frame.</summary>
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }
}
