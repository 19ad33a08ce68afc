// Stand-in for the Firebase client that FirebaseAgent uses (namespace Frozen): Firebase.CreateNew
// gives an IFirebase reference to a place in the database tree, with SetValue, value events
// (ValueUpdated, which fires once with the current value and again on each change), Facebook token
// sign-in (AuthWithOAuthToken) and UnAuth. The database is a JSON tree kept in one local file
// (Firebase.StorePath, env FIREBASE_STORE, default firebase.json in the data folder): the address's
// host is ignored and its path names the place in the tree. A token is accepted when the Facebook
// stand-in issued it and it has not expired; the uid is "facebook:<user id>". No access rules are
// applied. Changes made by another game sharing the file are seen on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LocalServices;

namespace Frozen
{
    public interface IFirebase
    {
        /// <summary>Replaces the value here (dictionaries, lists, strings, numbers, bools); null removes it.</summary>
        void SetValue(object value);
        void AuthWithOAuthToken(string provider, string token, Action<AuthData> onSuccess, Action<FirebaseError> onError);
        void UnAuth();
        event EventHandler<FirebaseChangedEventArgs> ValueUpdated;
    }

    public interface IDataSnapshot
    {
        bool Exists { get; }
        string Key { get; }
        /// <summary>The value as a Dictionary&lt;string,object&gt;; null when it is not an object.</summary>
        IDictionary<string, object> DictionaryValue { get; }
    }

    public class FirebaseError
    {
        public string Message { get; private set; }
        public string Details { get; private set; }
        public FirebaseError(string message, string details) { Message = message; Details = details; }
    }

    public class AuthData
    {
        public string Uid { get; private set; }
        public AuthData(string uid) { Uid = uid; }
    }

    public class FirebaseChangedEventArgs : EventArgs
    {
        public IDataSnapshot DataSnapshot { get; private set; }
        public FirebaseChangedEventArgs(IDataSnapshot snapshot) { DataSnapshot = snapshot; }
    }

    public static class Firebase
    {
        static string storePath;

        public static string StorePath
        {
            get { return storePath ?? JsonFile.DataFile("FIREBASE_STORE", "firebase.json"); }
            set { storePath = value; }
        }

        /// <summary>Who is signed in; null before sign-in and after UnAuth.</summary>
        public static AuthData CurrentAuth { get; internal set; }

        public static IFirebase CreateNew(string url)
        {
            string path = url ?? "";
            int scheme = path.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                int slash = path.IndexOf('/', scheme + 3);
                path = slash < 0 ? "" : path.Substring(slash);
            }
            return new LocalFirebase(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    internal class Snapshot : IDataSnapshot
    {
        readonly object value;
        public Snapshot(string key, object value) { Key = key; this.value = value; }
        public bool Exists { get { return value != null; } }
        public string Key { get; private set; }
        public IDictionary<string, object> DictionaryValue { get { return value as Dictionary<string, object>; } }
    }

    internal class LocalFirebase : IFirebase
    {
        readonly string[] path;
        public LocalFirebase(string[] path) { this.path = path; }

        public void SetValue(object value) { LocalTree.Set(path, value); }

        public void AuthWithOAuthToken(string provider, string token, Action<AuthData> onSuccess, Action<FirebaseError> onError)
        {
            ServicePump.Post(() =>
            {
                string user = provider == "facebook" ? Facebook.Unity.LocalFacebook.UserForToken(token) : null;
                if (user == null)
                {
                    if (onError != null) onError(new FirebaseError("Invalid authentication credentials", "the " + provider + " token is unknown or has expired"));
                    return;
                }
                Firebase.CurrentAuth = new AuthData("facebook:" + user);
                if (onSuccess != null) onSuccess(Firebase.CurrentAuth);
            });
        }

        public void UnAuth() { Firebase.CurrentAuth = null; }

        public event EventHandler<FirebaseChangedEventArgs> ValueUpdated
        {
            add { LocalTree.Listen(this, path, value); }
            remove { LocalTree.Unlisten(this, value); }
        }
    }

    /// <summary>The tree, cached from its file, and the value listeners.</summary>
    internal static class LocalTree
    {
        class Listener
        {
            public IFirebase sender;
            public string[] path;
            public EventHandler<FirebaseChangedEventArgs> handler;
            public string delivered;    // JSON of the value last handed on; null before the first
        }

        static readonly List<Listener> listeners = new List<Listener>();
        static Dictionary<string, object> tree;
        static string treeFile;
        static DateTime treeTime;

        static LocalTree() { ServicePump.everyFrame += () => { if (listeners.Count > 0 && Reload()) Check(); }; }

        /// <summary>Reads the file if another writer changed it (or the path changed); true if it did.</summary>
        static bool Reload()
        {
            string file = Firebase.StorePath;
            DateTime time = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
            if (tree != null && file == treeFile && time == treeTime) return false;
            tree = JsonFile.Load(file);
            treeFile = file;
            treeTime = time;
            return true;
        }

        static object Get(string[] path)
        {
            Reload();
            object node = tree;
            foreach (string name in path)
            {
                Dictionary<string, object> dict = node as Dictionary<string, object>;
                if (dict == null || !dict.TryGetValue(name, out node)) return null;
            }
            return node;
        }

        internal static void Set(string[] path, object value)
        {
            // Stored as a copy in JSON's shapes; an empty object is no value, as in Firebase.
            object copy = FirebaseMiniJSON.Json.Deserialize(FirebaseMiniJSON.Json.Serialize(value));
            Reload();
            if (path.Length == 0) tree = copy as Dictionary<string, object> ?? new Dictionary<string, object>();
            else
            {
                List<Dictionary<string, object>> parents = new List<Dictionary<string, object>> { tree };
                for (int i = 0; i < path.Length - 1; i++)
                {
                    object next;
                    if (!parents[i].TryGetValue(path[i], out next) || !(next is Dictionary<string, object>))
                        parents[i][path[i]] = next = new Dictionary<string, object>();
                    parents.Add((Dictionary<string, object>)next);
                }
                Dictionary<string, object> empty = copy as Dictionary<string, object>;
                if (copy == null || (empty != null && empty.Count == 0)) parents[path.Length - 1].Remove(path[path.Length - 1]);
                else parents[path.Length - 1][path[path.Length - 1]] = copy;
                for (int i = path.Length - 1; i > 0 && parents[i].Count == 0; i--) parents[i - 1].Remove(path[i - 1]);
            }
            JsonFile.Save(treeFile, tree);
            treeTime = File.GetLastWriteTimeUtc(treeFile);
            ServicePump.Post(Check);
        }

        internal static void Listen(IFirebase sender, string[] path, EventHandler<FirebaseChangedEventArgs> handler)
        {
            listeners.Add(new Listener { sender = sender, path = path, handler = handler });
            ServicePump.Post(Check);
        }

        internal static void Unlisten(IFirebase sender, EventHandler<FirebaseChangedEventArgs> handler)
        {
            int i = listeners.FindIndex(l => l.sender == sender && l.handler == handler);
            if (i >= 0) listeners.RemoveAt(i);
        }

        /// <summary>Hands each listener its value when it differs from the one it last had.</summary>
        static void Check()
        {
            foreach (Listener l in listeners.ToList())
            {
                if (!listeners.Contains(l)) continue;
                string json = FirebaseMiniJSON.Json.Serialize(Get(l.path));
                if (json == l.delivered) continue;
                l.delivered = json;
                string key = l.path.Length == 0 ? null : l.path[l.path.Length - 1];
                try { l.handler(l.sender, new FirebaseChangedEventArgs(new Snapshot(key, FirebaseMiniJSON.Json.Deserialize(json)))); }
                catch (Exception e) { UnityEngine.Debug.LogError(e.ToString()); }
            }
        }
    }
}
