using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Holds the local user (me), its Facebook login with the friends and their scores, and the
/// messages (life gifts and life requests) sent to it; once logged in, the user and the level
/// scores are kept in the cloud account as well.
/// </summary>
public class UserManager : SingletonMonoBehaviour<UserManager> {
	public enum FBConnectionState { Disconnected, Connecting, Connected, Failed, Canceled, NoInternet }

	public User me;
	/// <summary>Friends who play, by Facebook id; null until a login loads them.</summary>
	public Dictionary<string, Friend> friends;
	/// <summary>Messages from friends; null until LoadLocalMessages or a login loads them.</summary>
	public List<GameRequest> requests;

	public Action onFBLogin;
	public Action onFBLoginFail;
	/// <summary>Raised when a login brings another account than the one this device played.</summary>
	public Action onSwitchFBUser;
	/// <summary>Raised when level progress or friends' positions changed after a login.</summary>
	public Action onReceiveLevelData;
	/// <summary>Raised with the answer (null when nothing was sent) of each SendLife.</summary>
	public Action<IResult> onFBRequestComplete;

	/// <summary>True once a login went through the whole sequence; false again after logout.</summary>
	public bool fbLoggedIn;
	/// <summary>False while a login sequence runs, so the connect popup holds back its success.</summary>
	public bool sequenceOver = true;

	private FBConnectionState fbState = FBConnectionState.Disconnected;
	private int pendingCalls;
	private bool showPopup;

	private static readonly List<string> permissions = new List<string> { "public_profile", "email", "user_friends" };
	private static readonly float cloudTimeout = 10f;
	private static readonly float friendScoresTimeout = 3f;
	private static readonly string messagesKey = "Messages";

	/// <summary>True while a Facebook call (a send or a delete) is waiting for its answer.</summary>
	public bool infbCall {
		get { return pendingCalls > 0; }
	}

	public bool isFBLoggedIn {
		get { return FB.IsInitialized && FB.IsLoggedIn; }
	}

	public FBConnectionState GetFBState() {
		return fbState;
	}

	/// <summary>
	/// A sign-in the device kept from an earlier run resumes quietly, without the connect popup.
	/// </summary>
	void Start() {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			return;
		}
		if (FB.IsInitialized) {
			OnFBInit();
		} else {
			FB.Init(OnFBInit);
		}
	}

	void OnFBInit() {
		if (FB.IsLoggedIn && sequenceOver) {
			showPopup = false;
			StartCoroutine(LoginSequence());
		}
	}

	/// <summary>
	/// Offline, the last cloud copy of the account stands in for it until a connection is back.
	/// </summary>
	public void CreateLocalUser() {
		if (CloudUser.currentUser == null && Prefs.HasKey("CachedCloudUser")
			&& Application.internetReachability == NetworkReachability.NotReachable) {
			try {
				CloudUser.LoadFromCache();
			} catch (Exception e) {
				Debug.LogWarning("Cached cloud user not usable : " + e.Message);
			}
		}
		me = new User();
	}

	/// <summary>
	/// Shows the connect popup and logs in; the popup follows the state until the sequence ends.
	/// A login already running is not started twice.
	/// </summary>
	public void FBLogin() {
		if (!sequenceOver) {
			return;
		}
		showPopup = true;
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			ShowConnectPopup();
			LoginFailed(FBConnectionState.NoInternet);
			return;
		}
		fbState = FBConnectionState.Connecting;
		sequenceOver = false;
		ShowConnectPopup();
		if (FB.IsInitialized) {
			LogIn();
		} else {
			FB.Init(LogIn);
		}
	}

	void LogIn() {
		FB.LogInWithReadPermissions(permissions, OnLoginResult);
	}

	void OnLoginResult(ILoginResult result) {
		if (result == null || !string.IsNullOrEmpty(result.Error)) {
			LoginFailed(FBConnectionState.Failed);
		} else if (result.Cancelled || !FB.IsLoggedIn) {
			LoginFailed(FBConnectionState.Canceled);
		} else {
			StartCoroutine(LoginSequence());
		}
	}

	void ShowConnectPopup() {
		if (PopupFBConnect.GetInstance() != null) {
			PopupFBConnect.GetInstance().Show();
		}
	}

	void HideConnectPopup(float delay) {
		if (showPopup && PopupFBConnect.GetInstance() != null) {
			PopupFBConnect.GetInstance().HideDelay(delay);
		}
	}

	void LoginFailed(FBConnectionState state) {
		fbState = state;
		sequenceOver = true;
		// The popup stays a moment so the failure can be read.
		HideConnectPopup(2f);
		if (onFBLoginFail != null) {
			onFBLoginFail();
		}
	}

	/// <summary>
	/// After Facebook: the cloud account (merged both ways with local progress), the profile, the
	/// friends and the messages; then the friends' scores for the map.
	/// </summary>
	IEnumerator LoginSequence() {
		sequenceOver = false;
		fbState = FBConnectionState.Connecting;
		// The user is built from the settings (start gems and boosters).
		while (ServerData.settings == null) {
			yield return null;
		}
		string fbId = AccessToken.CurrentAccessToken.UserId;
		// The device's user (made now if the title had none yet) tells which account played here.
		if (me == null) {
			CreateLocalUser();
		}
		if (me.isFBUser && me.fbUserId != fbId) {
			SwitchUser();
		}
		if (me == null) {
			CreateLocalUser();
		}
		if (me.fbUserId != fbId) {
			me.fbUserId = fbId;
		}

		bool cloudDone = false;
		bool cloudOk = false;
		CloudUser.LogIn(fbId, AccessToken.CurrentAccessToken.TokenString,
			uid => { cloudOk = true; cloudDone = true; },
			error => { cloudDone = true; });
		float start = Time.time;
		while (!cloudDone && Time.time - start < cloudTimeout) {
			yield return null;
		}
		CloudUser cloud = CloudUser.currentUser;
		while (cloudOk && cloud != null && !(cloud.gotInitialUserData && cloud.gotInitialScoresData)
			&& !CloudUser.authenticationError && Time.time - start < cloudTimeout) {
			yield return null;
		}
		if (cloudOk) {
			// Cloud values win over local ones; the merged result goes back up.
			me.UpdateAllFromCloud();
			me.UpdateCloudUserAndScores();
		}

		yield return StartCoroutine(GraphCall("/me?fields=id,name,first_name,gender,birthday", HttpMethod.GET, result => {
			if (cloudOk && string.IsNullOrEmpty(result.Error)) {
				Dictionary<string, string> profile = new Dictionary<string, string>();
				foreach (KeyValuePair<string, object> kv in result.ResultDictionary) {
					profile[kv.Key] = kv.Value == null ? string.Empty : kv.Value.ToString();
				}
				me.UpdateFBProfile(profile);
			}
		}));
		yield return StartCoroutine(GraphCall("/me/friends?fields=id,name,picture", HttpMethod.GET, result => OnFriends(result, cloudOk)));
		yield return StartCoroutine(GraphCall("/me/apprequests", HttpMethod.GET, OnRequests));

		fbLoggedIn = true;
		fbState = FBConnectionState.Connected;
		sequenceOver = true;
		MetricsManager.GetInstance().NotifyFBLogin();
		if (onFBLogin != null) {
			onFBLogin();
		}
		HideConnectPopup(1.5f);

		// Friends without a cloud record never answer, so the wait is bounded.
		start = Time.time;
		while (friends != null && Time.time - start < friendScoresTimeout && !AllFriendScoresIn()) {
			yield return null;
		}
		if (onReceiveLevelData != null) {
			onReceiveLevelData();
		}
	}

	bool AllFriendScoresIn() {
		foreach (Friend friend in friends.Values) {
			if (friend.scores == null) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The previous player's local progress and cached cloud copy are dropped; the new account's
	/// own progress comes from its cloud record.
	/// </summary>
	void SwitchUser() {
		me.Clear();
		DropCloudAccount();
		requests = null;
		Prefs.DeleteKey(messagesKey);
		me = null;
		if (onSwitchFBUser != null) {
			onSwitchFBUser();
		}
	}

	/// <summary>Signs out of the cloud account and drops its cached copy and the friends.</summary>
	void DropCloudAccount() {
		CloudUser.LogOut();
		Prefs.DeleteKey("CachedCloudUser");
		Prefs.DeleteKey("CachedCloudScores");
		friends = null;
	}

	void OnFriends(IGraphResult result, bool cloudOk) {
		if (!string.IsNullOrEmpty(result.Error) || result.ResultList == null) {
			return;
		}
		friends = new Dictionary<string, Friend>();
		foreach (object entry in result.ResultList) {
			Dictionary<string, object> data = entry as Dictionary<string, object>;
			if (data == null || !data.ContainsKey("id")) {
				continue;
			}
			Friend friend = new Friend();
			friend.fbId = data["id"].ToString();
			friend.name = data.ContainsKey("name") ? data["name"].ToString() : string.Empty;
			Dictionary<string, object> picture = data.ContainsKey("picture") ? data["picture"] as Dictionary<string, object> : null;
			Dictionary<string, object> pictureData = picture != null && picture.ContainsKey("data") ? picture["data"] as Dictionary<string, object> : null;
			if (pictureData != null) {
				friend.profilePicURL = pictureData.ContainsKey("url") ? pictureData["url"].ToString() : string.Empty;
				friend.silhouette = pictureData.ContainsKey("is_silhouette") && Convert.ToBoolean(pictureData["is_silhouette"]);
			}
			friends[friend.fbId] = friend;
			if (cloudOk) {
				friend.GetScoresFromCloud();
			}
		}
	}

	/// <summary>
	/// Facebook's list replaces the Facebook messages held; messages of other origin stay.
	/// </summary>
	void OnRequests(IGraphResult result) {
		if (!string.IsNullOrEmpty(result.Error) || result.ResultList == null) {
			return;
		}
		if (requests == null) {
			requests = new List<GameRequest>();
		}
		requests.RemoveAll(r => r.fbRequest);
		foreach (object entry in result.ResultList) {
			Dictionary<string, object> data = entry as Dictionary<string, object>;
			if (data != null) {
				requests.Add(new GameRequest(data));
			}
		}
		SaveMessages();
	}

	IEnumerator GraphCall(string query, HttpMethod method, Action<IGraphResult> callback) {
		bool done = false;
		pendingCalls++;
		FB.API(query, method, result => {
			pendingCalls--;
			done = true;
			callback(result);
		});
		while (!done) {
			yield return null;
		}
	}

	public void LogoutFB() {
		FB.LogOut();
		DropCloudAccount();
		fbLoggedIn = false;
		fbState = FBConnectionState.Disconnected;
		if (requests != null) {
			requests.RemoveAll(r => r.fbRequest);
		}
		SaveMessages();
	}

	/// <summary>
	/// Keeps the user on the device at once and, with a cloud account, in the cloud too.
	/// </summary>
	public void SaveUserDataAndScoresOnCloud() {
		if (me == null) {
			return;
		}
		Prefs.Save();
		if (CloudUser.isLoggedIn && me.cloudUser != null) {
			me.UpdateCloudUserAndScores();
		}
	}

	/// <summary>
	/// Friends with a score for the level, best first, as (score, friend).
	/// </summary>
	public List<KeyValuePair<int, Friend>> GetLeaderboardForLevel(int level) {
		List<KeyValuePair<int, Friend>> board = new List<KeyValuePair<int, Friend>>();
		if (friends == null) {
			return board;
		}
		foreach (Friend friend in friends.Values) {
			int score = friend.GetScoreForLevel(level);
			if (score > 0) {
				board.Add(new KeyValuePair<int, Friend>(score, friend));
			}
		}
		board.Sort((a, b) => b.Key.CompareTo(a.Key));
		return board;
	}

	/// <summary>
	/// The messages kept on the device from the last fetch, so they show at once and offline;
	/// when logged in, Facebook's current list follows.
	/// </summary>
	public void LoadLocalMessages() {
		requests = new List<GameRequest>();
		ArrayList stored = Prefs.HasKey(messagesKey) ? MiniJSON.jsonDecode(Prefs.GetString(messagesKey)) as ArrayList : null;
		if (stored != null) {
			foreach (object entry in stored) {
				Hashtable ht = entry as Hashtable;
				if (ht == null) {
					continue;
				}
				requests.Add(new GameRequest(new DateTime(long.Parse(ht["time"].ToString())), ht["id"].ToString(),
					ht["fbid"].ToString(), ht["name"].ToString(),
					(GameRequest.RequestType)Enum.Parse(typeof(GameRequest.RequestType), ht["type"].ToString()),
					ht["fb"].ToString() == bool.TrueString));
			}
		}
		if (fbLoggedIn && isFBLoggedIn) {
			StartCoroutine(GraphCall("/me/apprequests", HttpMethod.GET, OnRequests));
		}
	}

	void SaveMessages() {
		ArrayList stored = new ArrayList();
		if (requests != null) {
			foreach (GameRequest r in requests) {
				Hashtable ht = new Hashtable();
				ht["time"] = r.time.Ticks.ToString();
				ht["id"] = r.id ?? string.Empty;
				ht["fbid"] = r.fbId ?? string.Empty;
				ht["name"] = r.name ?? string.Empty;
				ht["type"] = r.type.ToString();
				ht["fb"] = r.fbRequest.ToString();
				stored.Add(ht);
			}
		}
		Prefs.SetString(messagesKey, MiniJSON.jsonEncode(stored));
	}

	public void DeleteRequest(GameRequest request) {
		if (requests != null) {
			requests.Remove(request);
		}
		SaveMessages();
		if (request.fbRequest) {
			DeleteFBRequest(request.id);
		}
	}

	public void DeleteRequests(string[] ids) {
		foreach (string id in ids) {
			GameRequest request = requests != null ? requests.Find(r => r.id == id) : null;
			if (request != null) {
				requests.Remove(request);
			}
			if (request == null || request.fbRequest) {
				DeleteFBRequest(id);
			}
		}
		SaveMessages();
	}

	void DeleteFBRequest(string id) {
		if (!isFBLoggedIn || string.IsNullOrEmpty(id)) {
			return;
		}
		pendingCalls++;
		FB.API("/" + id, HttpMethod.DELETE, result => {
			pendingCalls--;
			if (!string.IsNullOrEmpty(result.Error)) {
				Debug.LogWarning("Request not deleted " + id + " : " + result.Error);
			}
		});
	}

	/// <summary>
	/// Sends a life to each friend; onFBRequestComplete gets the answer.
	/// </summary>
	public void SendLife(string[] fbIds) {
		if (fbIds == null || fbIds.Length == 0 || !isFBLoggedIn) {
			if (onFBRequestComplete != null) {
				onFBRequestComplete(null);
			}
			return;
		}
		Hashtable texts = ServerData.instance != null ? ServerData.instance.sendLivesHT : null;
		int count = fbIds.Length;
		pendingCalls++;
		FB.AppRequest(TextOf(texts, "message"), fbIds, null, null, null, "Life", TextOf(texts, "title"), result => {
			pendingCalls--;
			if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {
				MetricsManager.GetInstance().NotifyLifeSent(count);
			}
			if (onFBRequestComplete != null) {
				onFBRequestComplete(result);
			}
		});
	}

	/// <summary>
	/// A text of the request texts (Texts/inviteTexts), empty when missing.
	/// </summary>
	public static string TextOf(Hashtable texts, string key) {
		if (texts == null || !texts.ContainsKey(key) || texts[key] == null) {
			return string.Empty;
		}
		return texts[key].ToString();
	}
}
