// Part of the Facebook SDK stand-in (see FB.cs): the local "server". It keeps one JSON file:
//   users    { id: { id, name, first_name, last_name, friends: [ids], score?, any other profile field } }
//   tokens   { token: { user, expires, permissions } }
//   requests { "<request>_<recipient>": { id, created_time, from{id,name}, to{id,name}, message, data, title } }
//   nextRequest
// and answers the Graph paths and app requests from it. The file is read and written on every
// call, so two games sharing it see each other's users, requests and scores.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LocalServices;

namespace Facebook.Unity
{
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
        internal static AccessToken LogIn(string userId, string name, List<string> permissions)
        {
            Dictionary<string, object> store = JsonFile.Load(FB.StorePath);
            Dictionary<string, object> users = Section(store, "users");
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
            tokens[token] = new Dictionary<string, object> { { "user", userId }, { "expires", expires.ToString("o") }, { "permissions", permissions } };
            JsonFile.Save(FB.StorePath, store);
            return new AccessToken(token, userId, expires, permissions);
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
            List<string> permissions = ((entry["permissions"] as List<object>) ?? new List<object>()).Select(p => p.ToString()).ToList();
            return new AccessToken(token, userId, Expiry(entry), permissions);
        }

        internal static LocalResult SendRequests(string from, string message, List<string> named, List<string> excluded,
            int? maxRecipients, string data, string title)
        {
            Dictionary<string, object> store = JsonFile.Load(FB.StorePath);
            Dictionary<string, object> sender = User(store, from);
            List<string> friends = Friends(sender);
            IEnumerable<string> chosen = (named.Count > 0 ? named : friends).Where(r => friends.Contains(r) && !excluded.Contains(r) && User(store, r) != null).Distinct();
            List<string> recipients = (maxRecipients.HasValue ? chosen.Take(maxRecipients.Value) : chosen).ToList();
            if (recipients.Count == 0)
                return named.Count > 0 ? LocalResult.Fail("(#100) Requests can only be sent to friends", 100) : LocalResult.Cancel();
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

        /// <summary>A user's public fields (everything stored but friends and score), narrowed to the
        /// requested "fields" when given.</summary>
        static Dictionary<string, object> View(Dictionary<string, object> user, Dictionary<string, string> args)
        {
            Dictionary<string, object> view = user.Where(p => p.Key != "friends" && p.Key != "score").ToDictionary(p => p.Key, p => p.Value);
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

        static Dictionary<string, object> Score(Dictionary<string, object> user)
        {
            return new Dictionary<string, object> { { "score", user["score"] }, { "user", Brief(user) } };
        }

        static LocalResult Data(IEnumerable<object> items)
        {
            List<object> data = items.ToList();
            return LocalResult.Success(new Dictionary<string, object>
            {
                { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", data.Count } } },
            });
        }

        static LocalResult Done()
        {
            return LocalResult.Success(new Dictionary<string, object> { { "success", true } });
        }

        internal static LocalResult Graph(AccessToken token, string query, HttpMethod method, IDictionary<string, string> formData)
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
            if (formData != null) foreach (KeyValuePair<string, string> kv in formData) args[kv.Key] = kv.Value;
            List<string> seg = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (seg.Count > 0 && seg[0].Length > 1 && seg[0][0] == 'v' && char.IsDigit(seg[0][1])) seg.RemoveAt(0);
            if (seg.Count == 0 || seg.Count > 2) return LocalResult.Fail("(#2500) Unknown path: " + query, 2500);
            string id = seg[0] == "me" ? me : seg[0];
            string edge = seg.Count > 1 ? seg[1] : null;

            Dictionary<string, object> store = JsonFile.Load(FB.StorePath);
            Dictionary<string, object> users = Section(store, "users"), requests = Section(store, "requests");
            Dictionary<string, object> self = User(store, me);
            List<string> friends = Friends(self);

            if (id == "app" && edge == "scores" && method == HttpMethod.GET)
            {
                IEnumerable<Dictionary<string, object>> players = new[] { self }.Concat(friends.Select(f => User(store, f)));
                return Data(players.Where(u => u != null && u.ContainsKey("score"))
                    .OrderByDescending(u => Convert.ToInt64(u["score"])).Select(u => (object)Score(u)));
            }
            if (edge == null && requests.ContainsKey(id))
            {
                Dictionary<string, object> request = (Dictionary<string, object>)requests[id];
                bool toMe = ((Dictionary<string, object>)request["to"])["id"].ToString() == me;
                if (method == HttpMethod.GET && (toMe || ((Dictionary<string, object>)request["from"])["id"].ToString() == me))
                    return LocalResult.Success(request);
                if (method == HttpMethod.DELETE && toMe)
                {
                    requests.Remove(id);
                    JsonFile.Save(FB.StorePath, store);
                    return Done();
                }
                return LocalResult.Fail("(#200) Permissions error", 200);
            }
            Dictionary<string, object> user = id == me || friends.Contains(id) ? User(store, id) : null;
            if (user == null) return LocalResult.Fail("(#803) Some of the aliases you requested do not exist: " + id, 803);

            switch (edge)
            {
                case null:
                    if (method == HttpMethod.GET) return LocalResult.Success(View(user, args));
                    break;
                case "friends":
                    if (method == HttpMethod.GET && id == me)
                        return Data(friends.Select(f => User(store, f)).Where(f => f != null).Select(f => (object)View(f, args)));
                    break;
                case "apprequests":
                    if (method == HttpMethod.GET && id == me)
                        return Data(requests.Values.OfType<Dictionary<string, object>>()
                            .Where(r => ((Dictionary<string, object>)r["to"])["id"].ToString() == me)
                            .OrderByDescending(r => r["created_time"].ToString()).Cast<object>());
                    break;
                case "picture":
                    if (method == HttpMethod.GET) return LocalResult.Success(Picture());
                    break;
                case "scores":
                    if (method == HttpMethod.GET)
                        return Data(user.ContainsKey("score") ? new object[] { Score(user) } : new object[0]);
                    long score;
                    if (id != me) return LocalResult.Fail("(#200) Permissions error", 200);
                    if (method == HttpMethod.DELETE) user.Remove("score");
                    else if (args.ContainsKey("score") && long.TryParse(args["score"], out score)) user["score"] = score;
                    else return LocalResult.Fail("(#100) The parameter score is required", 100);
                    JsonFile.Save(FB.StorePath, store);
                    return Done();
                case "permissions":
                    if (method == HttpMethod.GET && id == me)
                        return Data(token.Permissions.Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }));
                    break;
            }
            return LocalResult.Fail("(#2500) Unknown path components: /" + edge, 2500);
        }
    }
}
