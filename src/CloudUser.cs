/*
 * Keeps the signed-in player's cloud record and scores as string-keyed dictionaries, caches both
 * as JSON in Prefs, and passes login and data events from FirebaseAgent on to static callbacks.
 * LogIn wires the agent's static handlers to this class and to the single currentUser, then starts
 * the agent's login. The agent later pushes server data into OnReceivedUserData and
 * OnReceivedScoresData. Saves write the cache first and then the server. LoadFromCache restores a
 * cached record and, when it holds an fbid and a token, logs in again with them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class CloudUser {
	public static CloudUser currentUser;
	public IDictionary<string,object> userData;
	public IDictionary<string,object> scores;
	public IList<string> dirtyKeys;
	public static Action<string> onLoginSuccess;
	public static Action<string> onLoginFail;
	public static Action onReceivedUserData;
	public static Action onReceivedScoresData;
	public static bool isLoggedIn;
	public string uid;
	public bool gotInitialUserData;
	public bool gotInitialScoresData;
	public static bool authenticationError = false;
	private string _token;
	private long _tokenExpiration;

	public CloudUser(){

	}
	/// <summary>
	/// When the SDK reports a login, each read copies its current token through the setter, so it
	/// is also written to Prefs. Otherwise the in-memory value is returned, then the Prefs copy,
	/// then an empty string.
	/// </summary>
	private string token{
		get{
			if(Facebook.Unity.FB.IsLoggedIn){
				token = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
				return _token;
			}else{
				if(!string.IsNullOrEmpty(_token)) return _token;
				if(Prefs.HasKey("FBToken")){
					_token = Prefs.GetString("FBToken");
					return _token;
				}else{
					return string.Empty;
				}
			}
		}
		set{
			_token = value;
			Prefs.SetString ("FBToken",_token);
		}
		
	}
	/// <summary>
	/// Same fallback order as the token, holding the expiry as DateTime ticks; Prefs keeps it as a
	/// string, which is parsed back on read.
	/// </summary>
	private long tokenExpiration{
		get{
			if(Facebook.Unity.FB.IsLoggedIn){
				tokenExpiration = Facebook.Unity.AccessToken.CurrentAccessToken.ExpirationTime.Ticks;
				return _tokenExpiration;
			}else{
				if(_tokenExpiration != 0) return _tokenExpiration;
				if(Prefs.HasKey("FBTokenExpiration")){
					_tokenExpiration = Prefs.GetString("FBTokenExpiration").ToLong();
					return _tokenExpiration;
				}else{
					return 0;
				}
			}
		}
		set {
			_tokenExpiration = value;
			Prefs.SetString("FBTokenExpiration",_tokenExpiration.ToString());
		}
	}
	public static void LogOut(){
	
		FirebaseAgent.Logout();
		currentUser = null;
	}
	/// <summary>
	/// Coroutine form that logs out and then waits one second before finishing.
	/// </summary>
	public static IEnumerator LogoutAsync(){
		LogOut();
		yield return new WaitForSeconds(1f);
	}
	
	/// <summary>
	/// Each call sets the agent's handlers anew, so a repeated login calls each callback once.
	/// </summary>
	public static void LogIn(string fbId,string token,Action<string> onSuccess,Action<string> onFail) {
		Debug.Log("Cloud Log in");
		FirebaseAgent.onLoginSuccess = OnLoginSuccess;
		FirebaseAgent.onLoginFail = OnLoginFail;
		authenticationError = false;
		onLoginSuccess  = onSuccess ;
		onLoginFail =  onFail;
		Debug.Log("Cloud Log in 1");
		if(currentUser ==null){
			Debug.Log("new CloudUser");
			currentUser = new CloudUser();
		}
		// Data handlers bind to the current user instance alone, which survives across logins unless
		// LogOut clears it.
		FirebaseAgent.onReceivedUserData = currentUser.OnReceivedUserData;	
		FirebaseAgent.onReceivedScoresData = currentUser.OnReceivedScoresData;
		Debug.Log("Calling Agent Login");		
		FirebaseAgent.Login(fbId,token);
	}
	
	/// <summary>
	/// Runs after the agent has subscribed to the user and scores nodes, so currentUser must exist;
	/// LogIn creates it before calling the agent.
	/// </summary>
	static void OnLoginSuccess(string uid){
		currentUser.uid = uid;
		isLoggedIn = true;
		authenticationError = false;
		
		if(onLoginSuccess != null)	onLoginSuccess(uid);
		
	}
	static void OnLoginFail(string e){
		isLoggedIn = false;
		authenticationError = true;
		if(onLoginFail != null)onLoginFail(e);
	}
	/// <summary>
	/// The agent adds "uid" to this same dictionary after the cache copy is written, so the cache
	/// holds it from the next save on.
	/// </summary>
	public void SaveUserToCloud(){
        if(ServerData.debugLog)		Debug.LogWarning("Save user to cloud");
        // The token is stored in the record so LoadFromCache can log in again from the cache.
        if(userData != null && !string.IsNullOrEmpty(token)){
			userData["token"] = token;
		}
		SaveUserToCache();
		FirebaseAgent.GetAgent().SaveUserData(userData);
	}
	public void SaveScoresToCloud(){
		SaveScoresToCache();
		FirebaseAgent.GetAgent().SaveScoresData(scores);
	}
	
	/// <summary>
	/// Set the specified key with a value (e.g. field@name)
	/// will create or overwrite the key in userData
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='value'>
	/// Value.
	/// </param>
	public void Set(string key,object value){
		if(userData ==null){
			userData = new Dictionary<string, object>();
		}
		// object.Equals compares boxed values, so setting the same value twice leaves dirtyKeys
		// unchanged. A changed value adds the key again, so the list can hold duplicates.
		if(userData.ContainsKey(key) && object.Equals(userData[key], value)) return;
		userData[key] = value;
		if(dirtyKeys == null) dirtyKeys = new List<string>();
		dirtyKeys.Add(key);
	}
	
	/// <summary>
	/// Get the specified key (e.g. field@name)
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	public object Get(string key){
		if(userData == null) return null;
		if(userData.ContainsKey(key)){
			return userData[key];
		}else{
			return null;
		}
		
	}
	/// <summary>
	/// Check if userData contains key. UserData must first be initialized from cloud if it has never been set
	/// </summary>
	/// <returns>
	/// <c>true</c>, Key exists, <c>false</c> otherwise.
	/// </returns>
	/// <param name='key'>
	/// Key.
	/// </param>
	public bool ContainsKey(string key){
		if(userData ==null) return false;//no ground truth
		return userData.ContainsKey(key);
	}
	/// <summary>
	/// True once Set has changed the key since dirtyKeys was created.
	/// </summary>
	public bool IsKeyDirty(string key){
		if(dirtyKeys ==null) return false;
		return dirtyKeys.Contains(key);
	}
	
	/// <summary>
	/// Replaces the whole record with the server copy, so values set locally but not yet saved are
	/// dropped. data is null when the server has no record.
	/// </summary>
	public void OnReceivedUserData(IDictionary<string,object> data){
		Debug.Log("Received User Data");
		gotInitialUserData = true;
		userData = data;

		if(onReceivedUserData !=null)
		   onReceivedUserData();
	}
	public void OnReceivedScoresData(IDictionary<string,object> data){
		Debug.Log("Received Scores Data");
		gotInitialScoresData = true;
		scores = data;

		if(onReceivedScoresData!=null)
			onReceivedScoresData();
    }
    /// <summary>
    /// Callers must check userData for null first; SaveUserToCache is the only caller.
    /// </summary>
    void AddTokenToData(){
        if(string.IsNullOrEmpty(token))
            return;
        userData["token"] = token;
        userData["tokenExpiration"] = tokenExpiration;
        
    }
    public void SaveUserToCache(){
        if(userData !=null){
            AddTokenToData();
            string json = FirebaseMiniJSON.Json.Serialize(userData);
            Debug.Log("Cached CloudUser json");
            Prefs.SetString("CachedCloudUser",json);

        }
    }
    
    public void SaveScoresToCache(){
        if(scores !=null){
            string json = FirebaseMiniJSON.Json.Serialize(scores);
            

            Prefs.SetString("CachedCloudScores",json);
            Debug.Log("Cached Scores json : "+ json);
        }
    }
	public static void LoadFromCache(){
		if(Prefs.HasKey("CachedCloudUser")){
			if(currentUser == null){
				currentUser = new CloudUser();
				
			}			
			// An existing currentUser is reused and its record overwritten. MiniJSON yields a
			// Dictionary for a JSON object, which is what the cast needs.
			currentUser.userData = (Dictionary<string,object>) FirebaseMiniJSON.Json.Deserialize(Prefs.GetString("CachedCloudUser",string.Empty));
            if(Prefs.HasKey("CachedCloudScores")){
                
                currentUser.scores = (Dictionary<string,object>) FirebaseMiniJSON.Json.Deserialize(Prefs.GetString("CachedCloudScores",string.Empty));
            }
            // A record cached without a token (or fbid) can't log in again.
            if(!isLoggedIn && currentUser.userData.ContainsKey("fbid") && currentUser.userData.ContainsKey("token")){
                LogIn(currentUser.userData["fbid"].ToString(),currentUser.userData["token"].ToString(),OnCloudLoginSuccess,OnCloudLoginFail);
            }
		}
	}
    /// <summary>
    /// Results of the automatic login from cache are only logged.
    /// </summary>
    static void OnCloudLoginSuccess(string uid){
        Debug.Log("Cloud Login Success");
    
    }
        
	static void OnCloudLoginFail(string e){
        Debug.Log("Cloud Login Failed \n" + e );
    }
	

}
