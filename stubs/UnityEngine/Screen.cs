// Stand-in for UnityEngine.Screen and SleepTimeout: a 720x1280 portrait phone screen.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; } = 720;
        public static int height { get; } = 1280;
        /// <summary>
        /// Settable in this stub, while Unity's Screen.dpi is read-only.
        /// </summary>
        public static float dpi { get; set; } = 320f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static void Reset() { dpi = 320f; sleepTimeout = SleepTimeout.SystemSetting; }
    }
}
