// Stand-in for UnityEngine.Screen and SleepTimeout: a 720x1280 portrait phone screen by default;
// SetResolution changes the size.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;
        public static float dpi { get; set; } = 320f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset() { width = 720; height = 1280; dpi = 320f; sleepTimeout = SleepTimeout.SystemSetting; }
    }
}
