// Shared support of the local service stand-ins (Facebook, Firebase, Prime31 billing); stands in
// for nothing itself. The real services answer asynchronously, so ServicePump delivers their
// answers on a later frame of the engine; JsonFile reads and writes the JSON files they keep.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LocalServices
{
    internal class ServicePump : MonoBehaviour
    {
        static ServicePump pump;
        static readonly Queue<Action> queue = new Queue<Action>();
        /// <summary>Run every frame before the queued answers (Firebase watches its file here).</summary>
        internal static event Action everyFrame;

        /// <summary>Runs the action on the next frame.</summary>
        internal static void Post(Action action)
        {
            Ensure();
            queue.Enqueue(action);
        }

        /// <summary>Makes the pump object; answers queued before the engine was reset (when the
        /// old pump was destroyed) are dropped with it.</summary>
        internal static void Ensure()
        {
            if (pump != null) return;
            queue.Clear();
            GameObject go = new GameObject("LocalServices");
            DontDestroyOnLoad(go);
            pump = go.AddComponent<ServicePump>();
        }

        void Update()
        {
            if (everyFrame != null) Run(everyFrame);
            // Answers posted while these run wait for the next frame.
            for (int n = queue.Count; n > 0 && queue.Count > 0; n--) Run(queue.Dequeue());
        }

        static void Run(Action action)
        {
            // As in Unity, a failing callback is logged and the others still run.
            try { action(); }
            catch (Exception e) { Debug.LogError(e.ToString()); }
        }
    }

    internal static class JsonFile
    {
        internal static string DataFile(string envVariable, string fileName)
        {
            string path = Environment.GetEnvironmentVariable(envVariable);
            return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, fileName) : path;
        }

        internal static Dictionary<string, object> Load(string path)
        {
            Dictionary<string, object> data = File.Exists(path)
                ? FirebaseMiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
            return data ?? new Dictionary<string, object>();
        }

        internal static void Save(string path, object data)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            // Written whole and moved into place, so a second game reading the file never sees half of it.
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, FirebaseMiniJSON.Json.Serialize(data));
            File.Move(temp, path, true);
        }
    }
}
