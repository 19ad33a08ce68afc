// Stand-in for UnityEngine.GameObject: a named node of the scene tree holding components, with its
// own active flag, layer and tag; Find looks over active scene objects by name or "A/B" path.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;        // false for prefab assets (Resources.Load) and clones being built
        internal bool activeRecorded; // the activeInHierarchy that lifecycle messages last followed
        internal bool keepOnLoad;     // DontDestroyOnLoad

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (Engine.building == 0) { inScene = true; activeRecorded = true; Engine.objects.Add(this); }
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Engine.RefreshActive(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Adds the component (and any [RequireComponent] ones missing); Awake/OnEnable run now if active.</summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = AddComponentRaw(componentType);
            if (inScene) Engine.ComponentAdded(c);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.gameObject = this;
                t.TakeOver(transform);
                components[0] = transform = t;
                return t;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }

        /// <summary>This object and its descendants, parents before children.</summary>
        internal List<GameObject> Tree()
        {
            var l = new List<GameObject>();
            void Walk(Transform t) { l.Add(t.gameObject); foreach (var c in t.children) Walk(c); }
            Walk(transform);
            return l;
        }

        // ---- finding ----
        /// <summary>First active scene object with this name, or whose ancestors match an "A/B" path
        /// ("/A/B" anchors A at the root).</summary>
        public static GameObject Find(string name)
        {
            bool anchored = name.StartsWith("/");
            var parts = (anchored ? name.Substring(1) : name).Split('/');
            foreach (var go in Engine.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                var t = go.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.name == parts[i]) { t = t.parentT; i--; }
                if (i < 0 && (!anchored || t == null)) return go;
            }
            return null;
        }
    }
}
