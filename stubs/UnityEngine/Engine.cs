// The stand-in's own entry (not Unity API): the frame loop that the player and tests drive, the scene
// registry, and the lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable,
// OnDestroy...) called by name through reflection, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    public static class Engine
    {
        static TextWriter log;
        static string dataPath, resourcesPath;
        static bool dataPathMade, quitSent;

        /// <summary>Where Debug writes (standard output unless set; TextWriter.Null silences it).</summary>
        public static TextWriter Log { get { return log ?? Console.Out; } set { log = value; } }

        /// <summary>Exceptions thrown by scripts in messages, coroutines and input handlers (logged and
        /// swallowed, as in Unity); cleared by Reset.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Application.persistentDataPath and the folder of the PlayerPrefs file; created on use.</summary>
        public static string DataPath
        {
            get
            {
                if (dataPath == null)
                {
                    var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    dataPath = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "unity-standin");
                }
                if (!dataPathMade) { Directory.CreateDirectory(dataPath); dataPathMade = true; }
                return dataPath;
            }
            set { dataPath = value; dataPathMade = false; PlayerPrefs.Unload(); }
        }

        /// <summary>The folder Resources.Load reads: by default the first Assets/Resources found upward from
        /// the working directory or from the program's folder.</summary>
        public static string ResourcesPath
        {
            get { return resourcesPath ?? (resourcesPath = FindResources()); }
            set { resourcesPath = value; Resources.ClearCache(); }
        }

        static string FindResources()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    var p = Path.Combine(d.FullName, "Assets", "Resources");
                    if (Directory.Exists(p)) return p;
                }
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources");
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();  // scene objects
        internal static readonly List<Component> scripted = new List<Component>();   // have Start/Update/LateUpdate/OnGUI
        internal static int building;        // >0 while prefabs and clones are built outside the scene
        internal static bool inEndOfFrame;
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();

        /// <summary>One frame: advances Time by the given seconds (scaled by Time.timeScale), calls Start
        /// on new behaviours, Update, resumes coroutines, LateUpdate, OnGUI, end-of-frame
        /// coroutines, then applies due Destroys and pending scene loads; keys pressed last only this frame.</summary>
        public static void Step(float seconds)
        {
            Time.frameCount++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();
            var frame = scripted.ToArray();
            foreach (var c in frame) if (Runs(c)) Send(c, "Update");
            Coroutine.RunAll(false);
            foreach (var c in frame) if (Runs(c)) Send(c, "LateUpdate");
            foreach (var c in frame) if (Runs(c)) Send(c, "OnGUI");
            inEndOfFrame = true;
            try { Coroutine.RunAll(true); } finally { inEndOfFrame = false; }
            ApplyDestroys();
            SceneManager.ApplyPending();
            if (Application.quitRequested && !quitSent) { quitSent = true; SendToAll("OnApplicationQuit", null); }
            Input.EndFrame();
        }

        /// <summary>For tests: destroys every object (with OnDisable/OnDestroy), drops coroutines and
        /// pending work, sets time back to 0 and clears scene callbacks, loaded resources, input, screen
        /// and recorded Application calls. DataPath and ResourcesPath stay.</summary>
        public static void Reset()
        {
            building = 0;
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parentT == null) DestroyNow(go);
            objects.Clear(); scripted.Clear(); Coroutine.running.Clear(); pendingDestroys.Clear();
            Time.time = Time.deltaTime = 0f;
            Time.frameCount = 0; Time.timeScale = 1f;
            SceneManager.Reset(); Resources.ClearCache(); PlayerPrefs.Unload(); Input.Reset(); Application.Reset(); Screen.Reset();
            Errors.Clear(); quitSent = false; inEndOfFrame = false;
        }

        // ---- lifecycle ----
        static bool IsEnabled(Component c) { return !(c is Behaviour b) || b.enabledField; }
        static bool Runs(Component c) { return !c.destroyed && c.started && c.gameObject.activeRecorded && IsEnabled(c); }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var c in scripted.ToArray())
                {
                    if (c.started || c.destroyed || !c.awoken || !c.gameObject.activeRecorded || !IsEnabled(c)) continue;
                    c.started = any = true;
                    var m = FindMethod(c.GetType(), "Start", 0);
                    if (m == null) continue;
                    if (Call(c, m, null) is IEnumerator routine && c is MonoBehaviour mb && !mb.destroyed) mb.StartCoroutine(routine);
                }
                if (!any) break;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (HasFrameMessages(c.GetType())) scripted.Add(c);
            var go = c.gameObject;
            if (!go.activeRecorded) return;
            Awake(c);
            if (go.activeRecorded && !c.destroyed && IsEnabled(c) && !c.enableSent) Enable(c);
        }

        /// <summary>Puts a freshly cloned tree into the scene and wakes it if active.</summary>
        internal static void AddToScene(GameObject root)
        {
            foreach (var go in root.Tree())
            {
                go.inScene = true; go.activeRecorded = false;
                objects.Add(go);
                foreach (var c in go.components) if (HasFrameMessages(c.GetType())) scripted.Add(c);
            }
            RefreshActive(root);
        }

        /// <summary>Follows a change of activeInHierarchy below go: Awake/OnEnable on activation,
        /// OnDisable (and coroutines stopped) on deactivation.</summary>
        internal static void RefreshActive(GameObject go)
        {
            if (!go.inScene || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == go.activeRecorded) return;
            go.activeRecorded = now;
            foreach (var c in go.components.ToArray())
            {
                if (go.activeRecorded != now) return;   // a message switched it back
                if (c.destroyed) continue;
                if (now)
                {
                    if (!c.awoken) Awake(c);
                    if (go.activeRecorded && !c.destroyed && IsEnabled(c) && !c.enableSent) Enable(c);
                }
                else
                {
                    if (c.enableSent) Disable(c);
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
            foreach (var child in go.transform.children.ToArray()) RefreshActive(child.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var go = b.gameObject;
            if (go == null || !go.inScene || !go.activeRecorded || !b.awoken || b.destroyed) return;
            if (b.enabledField && !b.enableSent) Enable(b);
            else if (!b.enabledField && b.enableSent) Disable(b);
        }

        static void Awake(Component c) { c.awoken = true; Send(c, "Awake"); }
        static void Enable(Component c) { c.enableSent = true; Send(c, "OnEnable"); }
        static void Disable(Component c) { c.enableSent = false; Send(c, "OnDisable"); }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ApplyDestroys()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = pendingDestroys.FindAll(p => p.Value <= Time.time);
                if (due.Count == 0) break;
                pendingDestroys.RemoveAll(p => p.Value <= Time.time);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go) DestroyTree(go);
            else if (obj is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the game object instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject root)
        {
            var tree = root.Tree();
            foreach (var go in tree)
                foreach (var c in go.components.ToArray())
                {
                    if (c.enableSent) Disable(c);
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            foreach (var go in tree)
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (c.awoken) Send(c, "OnDestroy");
                    c.destroyed = true;
                }
                go.activeRecorded = false;
                go.destroyed = true;
            }
            root.transform.Attach(null, -1);
            objects.RemoveAll(g => g.destroyed);
            scripted.RemoveAll(c => c.destroyed);
        }

        static void DestroyComponent(Component c)
        {
            if (c.enableSent) Disable(c);
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            scripted.Remove(c);
        }

        /// <summary>Single-mode scene load: destroys the root objects not kept by DontDestroyOnLoad.</summary>
        internal static void UnloadScene()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null && !go.keepOnLoad) DestroyNow(go);
        }

        // ---- messages by name ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, bool> frameTypes = new Dictionary<Type, bool>();

        /// <summary>An instance method of that name and parameter count, any visibility, in the type or its bases.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out var found)) return found;
            for (var k = type; k != null && found == null; k = k.BaseType)
                foreach (var m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount) { found = m; break; }
            return methods[key] = found;
        }

        static bool HasFrameMessages(Type t)
        {
            if (!frameTypes.TryGetValue(t, out var has))
                frameTypes[t] = has = FindMethod(t, "Start", 0) != null || FindMethod(t, "Update", 0) != null
                    || FindMethod(t, "LateUpdate", 0) != null || FindMethod(t, "OnGUI", 0) != null;
            return has;
        }

        static void Send(Component c, string message)
        {
            var m = FindMethod(c.GetType(), message, 0);
            if (m != null) Call(c, m, null);
        }

        /// <summary>Calls the method; a script exception is logged and recorded in Errors, as Unity does.</summary>
        internal static object Call(object target, MethodInfo m, object arg)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
        }

        public static void Report(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }

        /// <summary>SendMessage on one object: calls the named method on each of its components; false if none has it.</summary>
        internal static bool SendMessage(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed || c is Transform) continue;
                var m = FindMethod(c.GetType(), name, value == null ? 0 : 1) ?? FindMethod(c.GetType(), name, value == null ? 1 : 0);
                if (m == null) continue;
                any = true;
                Call(c, m, value);
            }
            return any;
        }

        static void SendToAll(string name, object value)
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy) SendMessage(go, name, value);
        }
    }
}
