// Stand-in for UnityEngine.Resources and UnityEngine.TextAsset. Resources.Load reads files under
// Engine.ResourcesPath: <path>.bytes|.txt|.json|.xml|.csv as a TextAsset, <path>.prefab as a prefab
// GameObject built from a text layout (see LoadPrefab); a path that isn't there gives null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] data;
        string textCache;
        public TextAsset() : this("") { }
        public TextAsset(string text) { textCache = text; data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public byte[] bytes { get { return data; } }
        /// <summary>The bytes as UTF-8 (a byte-order mark dropped).</summary>
        public string text { get { return textCache ?? (textCache = new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF')); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        /// <summary>
        /// Only these five extensions are read as a TextAsset in this stub, while Unity also
        /// imports other text files, such as .html, .htm, .yaml and .fnt, as TextAssets.
        /// </summary>
        static readonly string[] textExtensions = { ".bytes", ".txt", ".json", ".xml", ".csv" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            var basePath = Path.Combine(Engine.ResourcesPath, path.Replace('\\', '/'));
            bool component = typeof(Component).IsAssignableFrom(type);
            if (component || type.IsAssignableFrom(typeof(GameObject)))
            {
                var prefab = (GameObject)Cached(basePath + ".prefab", f => LoadPrefab(f));
                if (prefab != null) return component ? prefab.GetComponent(type) : prefab;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in textExtensions)
                {
                    var asset = Cached(basePath + ext, f => new TextAsset(File.ReadAllBytes(f)));
                    if (asset != null) return asset;
                }
            // Any other asset type, such as Texture2D, Sprite or AudioClip, gives null in this
            // stub, while Unity loads those from image or sound files in a Resources folder.
            return null;
        }

        static Object Cached(string file, Func<string, Object> load)
        {
            if (cache.TryGetValue(file, out var o) && o != null) return o;
            if (!File.Exists(file)) return null;
            o = load(file);
            o.name = Path.GetFileNameWithoutExtension(file);
            return cache[file] = o;
        }

        internal static void ClearCache() { cache.Clear(); }

        /// <summary>
        /// Builds a prefab (kept out of the scene, as a Unity asset) from a layout file: one object a line,
        /// two spaces of indent per level below the single root, written
        ///   Name: Component1, Component2{field=value; other=@Child} [inactive]
        /// The colon and list may be left out for an object with no components; [inactive] clears
        /// activeSelf; blank lines and lines starting with # are skipped. Component types are found by
        /// simple (or full) name among the loaded assemblies; "RectTransform" replaces the Transform.
        /// </summary>
        internal static GameObject LoadPrefab(string file)
        {
            GameObject root = null;
            var stack = new List<GameObject>();
            var fields = new List<(Component, string, string)>();
            Engine.building++;
            try
            {
                var lines = File.ReadAllLines(file);
                for (int n = 0; n < lines.Length; n++)
                {
                    var line = lines[n].TrimEnd();
                    var content = line.TrimStart(' ');
                    if (content.Length == 0 || content.StartsWith("#")) continue;
                    int indent = line.Length - content.Length;
                    string where = file + ":" + (n + 1) + ": ";
                    if (content.StartsWith("\t") || indent % 2 != 0) throw new InvalidDataException(where + "indent with two spaces per level");
                    int level = indent / 2;
                    if (level == 0 && root != null) throw new InvalidDataException(where + "a prefab has one root object");
                    if (level > stack.Count) throw new InvalidDataException(where + "indented deeper than its parent");
                    bool inactive = content.Contains("[inactive]");
                    content = content.Replace("[inactive]", "").Trim();
                    int colon = content.IndexOf(':');
                    var go = new GameObject(colon < 0 ? content : content.Substring(0, colon).Trim());
                    if (colon >= 0)
                        foreach (var part in SplitOutside(content.Substring(colon + 1), ','))
                        {
                            int brace = part.IndexOf('{');
                            var typeName = (brace < 0 ? part : part.Substring(0, brace)).Trim();
                            if (typeName.Length == 0) continue;
                            var type = FindComponentType(typeName) ?? throw new InvalidDataException(where + "no component type named " + typeName);
                            var component = go.GetComponent(type) ?? go.AddComponent(type);
                            if (brace >= 0)
                                foreach (var assignment in SplitOutside(part.Substring(brace + 1).TrimEnd().TrimEnd('}'), ';'))
                                    if (assignment.Trim().Length > 0) fields.Add((component, assignment, where));
                        }
                    go.activeSelf = !inactive;
                    if (level == 0) root = go;
                    else go.transform.Attach(stack[level - 1].transform, -1);
                    stack.RemoveRange(level, stack.Count - level);
                    stack.Add(go);
                }
            }
            finally { Engine.building--; }
            if (root == null) throw new InvalidDataException(file + ": no objects");
            foreach (var (component, assignment, where) in fields) SetField(root, component, assignment, where);
            return root;
        }

        static List<string> SplitOutside(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') quoted = !quoted;
                else if (!quoted && (c == '{' || c == '[' || c == '(')) depth++;
                else if (!quoted && (c == '}' || c == ']' || c == ')')) depth--;
                else if (!quoted && depth == 0 && c == separator) { parts.Add(text.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>
        /// Sets a field (or property) written `name=value` after a component as `Type{a=1; b=@Path}`, as
        /// the inspector would: text (quoted or bare), numbers, booleans, enum names, vectors `(x y z)`,
        /// `@Child/Path` for an object of the prefab (its component of the field's type, or of the type
        /// named after a `#`: `@Child#Type`), `res:path` for
        /// a resource, arrays or lists `[v1 v2 ...]`, and serialized structs `{a=1; b=2}`.
        /// </summary>
        static void SetField(GameObject root, Component component, string assignment, string where)
        {
            int eq = assignment.IndexOf('=');
            if (eq < 0) throw new InvalidDataException(where + "field without value: " + assignment);
            var name = assignment.Substring(0, eq).Trim();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            for (var t = component.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField(name, flags);
                var property = field == null ? t.GetProperty(name, flags) : null;
                if (field == null && (property == null || !property.CanWrite)) continue;
                var fieldType = field != null ? field.FieldType : property.PropertyType;
                var value = ParseValue(root, assignment.Substring(eq + 1).Trim(), fieldType, where);
                if (field != null) field.SetValue(component, value); else property.SetValue(component, value);
                return;
            }
            throw new InvalidDataException(where + component.GetType().Name + " has no field " + name);
        }

        static object ParseValue(GameObject root, string text, Type type, string where)
        {
            if (text.StartsWith("[") && (type.IsArray || type.IsGenericType))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in SplitOutside(text.Substring(1, text.Length - 2).Trim(), ' '))
                    if (item.Length > 0) items.Add(ParseValue(root, item, elementType, where));
                var array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            if (text.StartsWith("@") || text.StartsWith("res:"))
            {
                int hash = text.IndexOf('#');
                if (hash >= 0) { type = FindComponentType(text.Substring(hash + 1)); text = text.Substring(0, hash); }
                Object found = text.StartsWith("@") ? (text == "@" ? root.transform : root.transform.Find(text.Substring(1)))?.gameObject
                    : Load(text.Substring(4), typeof(Component).IsAssignableFrom(type) ? type : typeof(Object));
                if (found is GameObject go && typeof(Component).IsAssignableFrom(type)) found = go.GetComponent(type);
                return found ?? throw new InvalidDataException(where + "nothing found for " + text);
            }
            if (text.StartsWith("{") && !type.IsPrimitive && type != typeof(string))
            {
                // A serialized struct or class written inline: {field=value; other=value}.
                object value = Activator.CreateInstance(type);
                foreach (var assignment in SplitOutside(text.Substring(1, text.Length - 2), ';'))
                {
                    int eq = assignment.IndexOf('=');
                    if (eq < 0) continue;
                    var field = type.GetField(assignment.Substring(0, eq).Trim()) ?? throw new InvalidDataException(where + type.Name + " has no field " + assignment.Substring(0, eq).Trim());
                    field.SetValue(value, ParseValue(root, assignment.Substring(eq + 1).Trim(), field.FieldType, where));
                }
                return value;
            }
            if (text.StartsWith("\"") && text.EndsWith("\"")) text = text.Substring(1, text.Length - 2);
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Vector3) || type == typeof(Vector2))
            {
                var n = text.Trim('(', ')').Split(' ', StringSplitOptions.RemoveEmptyEntries);
                float x = float.Parse(n[0], CultureInfo.InvariantCulture), y = float.Parse(n[1], CultureInfo.InvariantCulture);
                return type == typeof(Vector2) ? new Vector2(x, y) : (object)new Vector3(x, y, n.Length > 2 ? float.Parse(n[2], CultureInfo.InvariantCulture) : 0f);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A component type by name: game scripts (global namespace) first, then UnityEngine ones.</summary>
        static Type FindComponentType(string name)
        {
            if (componentTypes.TryGetValue(name, out var found)) return found;
            int best = int.MaxValue;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null || t.IsAbstract || t.IsGenericTypeDefinition || !typeof(Component).IsAssignableFrom(t)) continue;
                    if (t.Name != name && t.FullName != name) continue;
                    int rank = t.FullName == name ? 0 : t.Namespace == null ? 1 : t.Namespace.StartsWith("UnityEngine") ? 2 : 3;
                    if (rank < best) { best = rank; found = t; }
                }
            }
            if (found != null) componentTypes[name] = found;
            return found;
        }
    }
}
