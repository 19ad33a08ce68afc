// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode). Scenes are not files
// here: a load (applied at the end of the frame) destroys the objects not kept by DontDestroyOnLoad,
// then raises sceneLoaded, where the player builds the new scene's root objects.
using System;
using System.Collections.Generic;
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; }
        static readonly List<Pending> pending = new List<Pending>();

        /// <summary>Loads at the end of the current frame (the next Engine.Step when called between frames).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            pending.Add(new Pending { name = sceneName, mode = mode });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add(new Pending { name = sceneName, mode = mode, op = op });
            return op;
        }

        /// <summary>Runs the queued loads in order; an async one held by allowSceneActivation=false waits at
        /// progress 0.9 and holds back the ones after it.</summary>
        internal static void ApplyPending()
        {
            while (pending.Count > 0)
            {
                var p = pending[0];
                if (p.op != null && !p.op.allowSceneActivation) { p.op.progress = 0.9f; return; }
                pending.RemoveAt(0);
                if (p.mode == LoadSceneMode.Single) Engine.UnloadScene();
                var scene = new Scene { name = p.name };
                var handlers = sceneLoaded;
                if (handlers != null)
                    foreach (Action<Scene, LoadSceneMode> h in handlers.GetInvocationList())
                    {
                        try { h(scene, p.mode); }
                        catch (Exception e) { Engine.Report(e); }
                    }
                p.op?.Complete();
            }
        }

        internal static void Reset() { sceneLoaded = null; pending.Clear(); }
    }
}
