// Stand-in for UnityEngine.Object: base of everything the engine owns. A destroyed object compares
// equal to null (as in Unity); Instantiate clones a GameObject tree; Destroy takes effect at the end
// of the frame (see Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            // Two distinct destroyed objects compare equal here; when neither reference is null,
            // Unity compares instance IDs, so they differ there.
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, position, rotation); }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (obj != null) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj != null) Engine.DestroyNow(obj); }

        /// <summary>Keeps the root of the target's tree through single-mode scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Given a child, this keeps its whole root tree; Unity applies DontDestroyOnLoad only
            // to root GameObjects and logs a warning for others.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        // ---- Find (active scene objects only, as in Unity) ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = FindObjectsOfType(typeof(T));
            var result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }
        static Object FindObjectOfType(Type type)
        {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { result.Add(go); continue; }
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }

        // ---- Cloning, as Unity's serializer does it: public and [SerializeField] fields of scripts
        //      (every field of the stand-in's own components), references into the cloned tree remapped.
        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                // This shallow copy shares reference fields, such as a Mesh's arrays, with the
                // original; Unity's Instantiate gives such assets their own copy of the data.
                var copy = (Object)original.MemberwiseClone();
                copy.objectName = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            Engine.building++;
            try
            {
                root = CloneTree(srcRoot, null, map);
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component) CopyComponent((Component)pair.Key, (Component)pair.Value, map);
            }
            finally { Engine.building--; }
            root.name = srcRoot.name + "(Clone)";
            var t = root.transform;
            if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldStays && position == null) { t.position = srcRoot.transform.position; t.rotation = srcRoot.transform.rotation; }
            }
            if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
            Engine.AddToScene(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.activeSelf = src.activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            if (src.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            var st = src.transform; var dt = go.transform;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            map[st] = dt;
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = go.AddComponentRaw(c.GetType());
            if (parent != null) dt.Attach(parent, -1);
            foreach (var child in st.children) CloneTree(child.gameObject, dt, map);
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledField = sb.enabledField;
            CopyFields(src, dst, map, 0);
        }

        static readonly Assembly stubsAssembly = typeof(Object).Assembly;

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var k = src.GetType(); k != null && !IsCoreBase(k); k = k.BaseType)
            {
                bool engineType = k.Assembly == stubsAssembly;
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (TryCopyValue(f.GetValue(src), f.FieldType, map, depth, out var value)) f.SetValue(dst, value);
                }
            }
        }

        static bool IsCoreBase(Type k)
        {
            return k == typeof(object) || k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour)
                || k == typeof(MonoBehaviour) || k == typeof(Transform) || k == typeof(GameObject);
        }

        static bool TryCopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = null;
            if (!IsCopyable(declared)) return false;
            // A null instance of a plain serializable class stays null in the clone; Unity's
            // serializer keeps no null for such fields and creates a new instance instead.
            if (v == null) return true;
            if (v is Object o) { result = map.TryGetValue(o, out var m) ? m : o; return true; }
            // Copying follows the value's runtime type, so derived data survives; Unity serializes
            // by the declared field type and gives the clone an instance of that type.
            var type = v.GetType();
            if (type.IsValueType || v is string) { result = v; return true; }
            if (depth >= 7) return true;
            if (v is Array array)
            {
                var et = type.GetElementType();
                var copy = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCopyValue(array.GetValue(i), et, map, depth + 1, out var e)) copy.SetValue(e, i);
                result = copy; return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v)
                    copy.Add(TryCopyValue(item, et, map, depth + 1, out var e) ? e : null);
                result = copy; return true;
            }
            if (!IsFramework(type.Assembly) && (type.Assembly == stubsAssembly || type.IsDefined(typeof(SerializableAttribute), false)))
            {
                var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, copy, map, depth + 1);
                result = copy; return true;
            }
            return false;
        }

        static bool IsCopyable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Nested arrays and lists count as copyable here; Unity's serializer skips arrays of
            // arrays and lists of lists.
            if (t.IsArray) return IsCopyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsCopyable(t.GetGenericArguments()[0]);
            // A field declared as object is copied here when its value is copyable; Unity's
            // serializer skips fields of type object.
            if (t.IsValueType || t == typeof(string) || t == typeof(object) || typeof(Object).IsAssignableFrom(t)) return true;
            return !IsFramework(t.Assembly);
        }

        static bool IsFramework(Assembly a)
        {
            var n = a.GetName().Name;
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard";
        }
    }
}
