// Stand-in for Facebook.Unity.FB, the Facebook SDK for Unity's entry point: Init, login and
// logout, Graph API calls, app requests and app events. Nothing reaches a network: users, friends,
// tokens and app requests live in a local JSON file (LocalFacebook), and every answer
// arrives on a later frame, as the real SDK's do.
//
// Settings for the player and tests (each may also come from an environment variable):
//   FB.LocalUserId   (FB_LOCAL_USER)       the id of this device's Facebook user; a first login
//                                          adds it to the file, friends with every user already there
//   FB.LocalUserName (FB_LOCAL_USER_NAME)  the name given to that user when it is added
//   FB.RefuseLogin   (FB_REFUSE_LOGIN=1)   logins are cancelled by the user
//   FB.StorePath     (FB_STORE)            the shared file; two games sharing it see each other
//                                          (default: facebook.json in the data folder)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LocalServices;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        static string localUserId, localUserName, storePath;
        static bool? refuseLogin;

        public static string LocalUserId
        {
            get { return localUserId ?? Environment.GetEnvironmentVariable("FB_LOCAL_USER") ?? "100001"; }
            set { localUserId = value; }
        }

        public static string LocalUserName
        {
            get { return localUserName ?? Environment.GetEnvironmentVariable("FB_LOCAL_USER_NAME") ?? "Player " + LocalUserId; }
            set { localUserName = value; }
        }

        public static bool RefuseLogin
        {
            get { return refuseLogin ?? Environment.GetEnvironmentVariable("FB_REFUSE_LOGIN") == "1"; }
            set { refuseLogin = value; }
        }

        public static string StorePath
        {
            get { return storePath ?? JsonFile.DataFile("FB_STORE", "facebook.json"); }
            set { storePath = value; }
        }

        /// <summary>Every app event logged, as "name value {key=value, ...}" (for tests).</summary>
        public static readonly List<string> LoggedEvents = new List<string>();

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.Now; }
        }

        /// <summary>The device keeps its sign-in in the data folder, so a restart stays logged in.</summary>
        static string SessionFile { get { return Path.Combine(Application.persistentDataPath, "facebook-session.txt"); } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            ServicePump.Post(() =>
            {
                IsInitialized = true;
                if (AccessToken.CurrentAccessToken == null && File.Exists(SessionFile))
                    AccessToken.CurrentAccessToken = LocalFacebook.Restore(File.ReadAllText(SessionFile).Trim(), LocalUserId);
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            ServicePump.Post(() =>
            {
                LocalResult result;
                if (!IsInitialized)
                    result = LocalResult.Fail("FB.Init has not completed", 1);
                else if (RefuseLogin)
                    result = LocalResult.Cancel();
                else
                {
                    AccessToken token = LocalFacebook.LogIn(LocalUserId, LocalUserName);
                    AccessToken.CurrentAccessToken = token;
                    File.WriteAllText(SessionFile, token.TokenString);
                    result = LocalResult.Success(new Dictionary<string, object>
                    {
                        { "access_token", token.TokenString }, { "user_id", token.UserId },
                    }, token);
                }
                Debug.Log("FB login: " + result.RawResult);
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            if (File.Exists(SessionFile)) File.Delete(SessionFile);
        }

        /// <summary>Answers Graph paths from the local file: me, me/friends, me/apprequests,
        /// DELETE &lt;request id&gt;; the "fields" argument picks a user's fields.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            ServicePump.Post(() =>
            {
                LocalResult result = IsLoggedIn
                    ? LocalFacebook.Graph(AccessToken.CurrentAccessToken, query, method)
                    : LocalResult.Fail("An active access token must be used to query information about the current user.", 2500);
                if (callback != null) callback(result);
            });
        }

        /// <summary>Sends a request to the given friends.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            List<string> named = to.ToList();
            ServicePump.Post(() =>
            {
                LocalResult result = IsLoggedIn
                    ? LocalFacebook.SendRequests(AccessToken.CurrentAccessToken.UserId, message, named, data, title)
                    : LocalResult.Fail("An active access token is required to send requests.", 2500);
                Debug.Log("FB app request: " + result.RawResult);
                if (callback != null) callback(result);
            });
        }

        public static void ActivateApp()
        {
            LogAppEvent("fb_mobile_activate_app");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string text = logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "")
                + (parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
            LoggedEvents.Add(text);
            Debug.Log("FB event: " + text);
        }
    }
}
