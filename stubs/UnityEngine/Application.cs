// Stand-in for UnityEngine.Application: the running app as seen by scripts; the things it would do
// outside (open a URL, quit) are recorded for the player and tests; ExternalEval does nothing.
using System.Collections.Generic;
namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string persistentDataPath { get { return Engine.DataPath; } }
        /// <summary>Settable by the player and tests (Unity reads it from the device).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Addresses passed to OpenURL, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>Set by Quit; the player ends when it sees it.</summary>
        public static bool quitRequested { get; internal set; }

        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL " + url); }
        public static void ExternalEval(string script) { }
        public static void Quit() { quitRequested = true; }

        internal static void Reset()
        {
            openedURLs.Clear(); quitRequested = false; targetFrameRate = -1;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }
}
