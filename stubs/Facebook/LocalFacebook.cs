// Part of the Facebook SDK stand-in (see FB.cs): the local "server". It keeps one JSON file:
//   users    { id: { id, name, first_name, last_name, friends: [ids], any other profile field } }
//   tokens   { token: { user, expires } }
//   requests { "<request>_<recipient>": { id, created_time, from{id,name}, to{id,name}, message, data, title } }
//   nextRequest
// and answers the Graph paths and app requests from it. The file is read and written on every
// call, so two games sharing it see each other's users and requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LocalServices;

namespace Facebook.Unity
{
    /// <summary>
    /// LogIn creates users and tokens, UserForToken and Restore look tokens up again, SendRequests
    /// writes app requests, and Graph reads them back or deletes them, each step on the current
    /// contents of the shared file. Unlike Facebook, a new user is made friends with everyone
    /// already stored, and no picture URLs are ever given.
    /// </summary>
    internal static class LocalFacebook
    {
        static Dictionary<string, object> Section(Dictionary<string, object> store, string name)
        {
            object section;
            if (!store.TryGetValue(name, out section) || !(section is Dictionary<string, object>))
                store[name] = section = new Dictionary<string, object>();
            return (Dictionary<string, object>)section;
        }

        static Dictionary<string, object> User(Dictionary<string, object> store, string id)
        {
            object user;
            return Section(store, "users").TryGetValue(id, out user) ? user as Dictionary<string, object> : null;
        }

        static List<string> Friends(Dictionary<string, object> user)
        {
            object friends = null;
            if (user == null || !user.TryGetValue("friends", out friends) || !(friends is List<object>)) return new List<string>();
            return ((List<object>)friends).Select(f => f.ToString()).ToList();
        }

        /// <summary>Adds the user on a first login (friends with everybody already in the file) and
        /// issues a token valid for 60 days.</summary>
        internal static AccessToken LogIn(string userId, string name)
        {
            Dictionary<string, object> store = JsonFile.Load(FB.StorePath);
            Dictionary<string, object> users = Section(store, "users");
            // On a first login the newcomer is added to every stored user's friend list and gets
            // all of them as friends. Facebook does not do this: there, friendships come from the
            // users themselves.
            if (User(store, userId) == null)
            {
                foreach (Dictionary<string, object> other in users.Values.OfType<Dictionary<string, object>>())
                {
                    List<string> theirs = Friends(other);
                    theirs.Add(userId);
                    other["friends"] = theirs;
                }
                string[] parts = name.Split(new[] { ' ' }, 2);
                users[userId] = new Dictionary<string, object>
                {
                    { "id", userId }, { "name", name }, { "first_name", parts[0] },
                    { "last_name", parts.Length > 1 ? parts[1] : "" }, { "friends", users.Keys.ToList() },
                };
            }
            Dictionary<string, object> tokens = Section(store, "tokens");
            foreach (string old in tokens.Keys.ToList())
                if (Expiry(tokens[old]) < DateTime.Now) tokens.Remove(old);
            string token = "local-" + Guid.NewGuid().ToString("N");
            DateTime expires = DateTime.Now.AddDays(60);
            tokens[token] = new Dictionary<string, object> { { "user", userId }, { "expires", expires.ToString("o") } };
            JsonFile.Save(FB.StorePath, store);
            return new AccessToken(token, userId, expires);
        }

        static DateTime Expiry(object entry)
        {
            Dictionary<string, object> e = entry as Dictionary<string, object>;
            DateTime expires;
            return e != null && e.ContainsKey("expires") && DateTime.TryParse(e["expires"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out expires)
                ? expires : DateTime.MinValue;
        }

        static Dictionary<string, object> TokenEntry(string token)
        {
            object entry;
            if (string.IsNullOrEmpty(token) || !Section(JsonFile.Load(FB.StorePath), "tokens").TryGetValue(token, out entry)) return null;
            return Expiry(entry) > DateTime.Now ? (Dictionary<string, object>)entry : null;
        }

        /// <summary>The user a token was issued to, or null for an unknown or expired token.</summary>
        internal static string UserForToken(string token)
        {
            Dictionary<string, object> entry = TokenEntry(token);
            return entry == null ? null : entry["user"].ToString();
        }

        /// <summary>The device's saved token, if still valid and issued to the device's user.</summary>
        internal static AccessToken Restore(string token, string userId)
        {
            Dictionary<string, object> entry = TokenEntry(token);
            if (entry == null || entry["user"].ToString() != userId) return null;
            return new AccessToken(token, userId, Expiry(entry));
        }

        internal static LocalResult SendRequests(string from, string message, List<string> named, string data, string title)
        {
            Dictionary<string, object> store = JsonFile.Load(FB.StorePath);
            Dictionary<string, object> sender = User(store, from);
            List<string> friends = Friends(sender);
            List<string> recipients = named.Where(r => friends.Contains(r) && User(store, r) != null).Distinct().ToList();
            if (recipients.Count == 0) return LocalResult.Fail("(#100) Requests can only be sent to friends", 100);
            long request = store.ContainsKey("nextRequest") ? Convert.ToInt64(store["nextRequest"]) : 1;
            store["nextRequest"] = request + 1;
            Dictionary<string, object> requests = Section(store, "requests");
            foreach (string to in recipients)
            {
                Dictionary<string, object> entry = new Dictionary<string, object>
                {
                    { "id", request + "_" + to },
                    { "created_time", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", CultureInfo.InvariantCulture) },
                    { "from", Brief(sender) }, { "to", Brief(User(store, to)) }, { "message", message ?? "" },
                };
                if (!string.IsNullOrEmpty(data)) entry["data"] = data;
                if (!string.IsNullOrEmpty(title)) entry["title"] = title;
                requests[request + "_" + to] = entry;
            }
            JsonFile.Save(FB.StorePath, store);
            return LocalResult.Success(new Dictionary<string, object> { { "request", request.ToString() }, { "to", recipients } });
        }

        static Dictionary<string, object> Brief(Dictionary<string, object> user)
        {
            return new Dictionary<string, object> { { "id", user["id"] }, { "name", user["name"] } };
        }

        /// <summary>A user's public fields (everything stored but friends), narrowed to the
        /// requested "fields" when given.</summary>
        static Dictionary<string, object> View(Dictionary<string, object> user, Dictionary<string, string> args)
        {
            Dictionary<string, object> view = user.Where(p => p.Key != "friends").ToDictionary(p => p.Key, p => p.Value);
            view["installed"] = true;
            view["picture"] = Picture();
            string fields;
            if (!args.TryGetValue("fields", out fields)) return view;
            HashSet<string> wanted = new HashSet<string>(fields.Split(',').Select(f => f.Trim().Split('.', '{', '(')[0])) { "id" };
            return view.Where(p => wanted.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
        }

        static Dictionary<string, object> Picture()
        {
            // No pictures are kept: every user shows the silhouette.
            return new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", "" }, { "is_silhouette", true } } } };
        }

        static LocalResult Data(IEnumerable<object> items)
        {
            List<object> data = items.ToList();
            return LocalResult.Success(new Dictionary<string, object>
            {
                { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", data.Count } } },
            });
        }

        internal static LocalResult Graph(AccessToken token, string query, HttpMethod method)
        {
            string path = query ?? "", me = token.UserId;
            Dictionary<string, string> args = new Dictionary<string, string>();
            int mark = path.IndexOf('?');
            if (mark >= 0)
            {
                foreach (string pair in path.Substring(mark + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    args[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
                path = path.Substring(0, mark);
            }
            List<string> seg = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Any path with more than two parts is refused, so one that starts with an API
            // version, such as v2.5/me, fails here, while the Graph API accepts a version prefix.
            if (seg.Count == 0 || seg.Count > 2) return LocalResult.Fail("(#2500) Unknown path: " + query, 2500);
            string id = seg[0] == "me" ? me : seg[0];
            string edge = seg.Count > 1 ? seg[1] : null;

            Dictionary<string, object> store = JsonFile.Load(FB.StorePath);
            Dictionary<string, object> requests = Section(store, "requests");
            Dictionary<string, object> self = User(store, me);
            List<string> friends = Friends(self);

            if (edge == null && requests.ContainsKey(id))
            {
                Dictionary<string, object> request = (Dictionary<string, object>)requests[id];
                if (method != HttpMethod.DELETE || ((Dictionary<string, object>)request["to"])["id"].ToString() != me)
                    return LocalResult.Fail("(#200) Permissions error", 200);
                requests.Remove(id);
                JsonFile.Save(FB.StorePath, store);
                return LocalResult.Success(new Dictionary<string, object> { { "success", true } });
            }
            if (id != me || self == null) return LocalResult.Fail("(#803) Some of the aliases you requested do not exist: " + id, 803);

            switch (edge)
            {
                case null:
                    if (method == HttpMethod.GET) return LocalResult.Success(View(self, args));
                    break;
                case "friends":
                    if (method == HttpMethod.GET)
                        return Data(friends.Select(f => User(store, f)).Where(f => f != null).Select(f => (object)View(f, args)));
                    break;
                case "apprequests":
                    if (method == HttpMethod.GET)
                        return Data(requests.Values.OfType<Dictionary<string, object>>()
                            .Where(r => ((Dictionary<string, object>)r["to"])["id"].ToString() == me)
                            .OrderByDescending(r => r["created_time"].ToString()).Cast<object>());
                    break;
            }
            return LocalResult.Fail("(#2500) Unknown path components: /" + edge, 2500);
        }
    }
}
