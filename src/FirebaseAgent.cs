/*
 * Talks to Firebase for the player's record and scores through one lazily created agent, and
 * reports results through static callbacks. Login authenticates a Facebook token against the root
 * reference. On success the agent listens on the user and scores nodes under "fb:" plus the
 * Facebook id. Each value update is forwarded as a dictionary, or as null when the node is empty.
 * Friend scores are fetched by one-shot listeners, tracked in two static maps keyed by the same
 * "fb:" path segment. Logout drops the listeners and the agent, then signs the Firebase session
 * out.
 */
using UnityEngine;
using System.Collections;
using System;
using Frozen;
using System.Collections.Generic;

public class FirebaseAgent {
	static FirebaseAgent agent;
	IFirebase userFirebase;
	IFirebase  scoresFirebase;
	IDataSnapshot userSnapshot;
	IDataSnapshot scoresSnapshot;
	public static Action<string> onLoginSuccess;
	public static Action<string> onLoginFail;
	public static Action<IDictionary<string,object>> onReceivedUserData;
	public static Action<IDictionary<string,object>> onReceivedScoresData;
	AuthData authData;
	string fbid;
	static string firebaseURL {
        get{
    		return ServerData.firebaseURL;		
        }
	}
	public static FirebaseAgent GetAgent(){
		if(agent== null){
			agent = new FirebaseAgent();
		}
		return agent;
	}
	
	public static void Login(string fbid,string token){
		GetAgent();
		agent.DoLogin(fbid, token);
		
        
	}
	/// <summary>
	/// fbid is kept for building the node paths once authentication succeeds.
	/// </summary>
	void DoLogin(string fbid,string token){
        if(ServerData.debugLog) Debug.Log("Firebase Login " + fbid);
        
        this.fbid = fbid;
        Debug.Log("Calll FIII");
        // This reference serves only for authentication; on success userFirebase points at the
        // user's own node.
        IFirebase authFirebase = Firebase.CreateNew(firebaseURL);
        Debug.Log("CallAuthWithOAuthToken");
        authFirebase.AuthWithOAuthToken("facebook",token,OnLoginSuccess,OnLoginFail);
	}
	public void OnLoginSuccess(AuthData auth){
        if(ServerData.debugLog) Debug.Log("auth success!!" + auth.Uid);
        authData = auth;
        // Drops listeners left on references from an earlier login, so a repeated login does not
        // receive each update twice.
        UnregistedDelegates();
        // Example: fbid 123 gives "<root>/users/fb:123" and "<root>/scores/fb:123".
        userFirebase = Firebase.CreateNew(firebaseURL+"/users/fb:"+fbid);
        scoresFirebase = Firebase.CreateNew(firebaseURL+"/scores/fb:"+fbid);
        
        scoresFirebase.ValueUpdated += OnScoreSelfUpdates;
        userFirebase.ValueUpdated += OnUserValue;
		if(onLoginSuccess != null)	onLoginSuccess(authData.Uid);
	}
	public void OnLoginFail(FirebaseError e){
		
		Debug.Log("auth failure!! \n" + e.Message + "\n" + e.Details + "\n");
		if(onLoginFail != null)onLoginFail(e.Message);
	
	}
	public void OnUserValue(object sender, FirebaseChangedEventArgs e){
		Debug.Log("User Data Received \n");
		if(!e.DataSnapshot.Exists){
			Debug.Log("No Data On Server!");
			userSnapshot = null;
		}else{
			userSnapshot = e.DataSnapshot;
		}
		// The unbraced if covers the whole if/else below, so nothing is sent when no handler is
		// set.
		if(onReceivedUserData!=null)
		
			if(userSnapshot!=null){
				onReceivedUserData((Dictionary<string,object>)userSnapshot.DictionaryValue);
			}else{
				onReceivedUserData(null);
			}
	}
	public void OnScoreSelfUpdates(object sender, FirebaseChangedEventArgs e){
		if(!e.DataSnapshot.Exists){
			Debug.Log("No Scores Data On Server!");
            
			scoresSnapshot = null;	
			if(onReceivedScoresData!=null)
				onReceivedScoresData(null);
			return;
		}else{
			scoresSnapshot = e.DataSnapshot;
            if(onReceivedScoresData!=null)
                onReceivedScoresData((Dictionary<string,object>)scoresSnapshot.DictionaryValue);
            
		}
		
	}
    public void SaveUserData(IDictionary<string,object>userDictionary){
        if(ServerData.debugLog) Debug.Log("Save user data");
        if(userFirebase == null) return;

        if(ServerData.debugLog)Debug.Log("Save user data not null");
        // Adds "uid" into the caller's dictionary itself, so CloudUser's userData keeps it after
        // the save.
        if(userDictionary != null && authData != null && !userDictionary.ContainsKey("uid"))
            userDictionary.Add("uid",authData.Uid);
		userFirebase.SetValue(userDictionary);
	}
	public void SaveScoresData(IDictionary<string,object> scores){
		if(scoresFirebase == null) return;
		if(scores!=null){
			if(!scores.ContainsKey("uid"))
				scores.Add ("uid",authData.Uid);
			if(!scores.ContainsKey("fbid"))
				scores.Add("fbid",fbid);
		}
		scoresFirebase.SetValue(scores);
	}	
	public static void GetScoresForFriend(string fbId,Action<IDictionary<string,object>> OnReceivedScores){
		string m_friendURL = "fb:" + fbId;
		// Both maps are created together on the first request. A second request for a friend who
		// is still pending is dropped, and its callback never runs.
		if(friendScoreRequests == null){
			friendScoreRequests = new Dictionary<string, IFirebase>();
			friendsCallbacks = new Dictionary<string, Action<IDictionary<string, object>>>();
		}else if(friendScoreRequests.ContainsKey(m_friendURL)){
			Debug.LogWarning("Already Getting score for friend : " + fbId);
			return;
		}
		IFirebase f = Firebase.CreateNew(firebaseURL + "/scores/" + m_friendURL);
		f.ValueUpdated += OnFriendsScore;
		friendScoreRequests[m_friendURL] = f;
		friendsCallbacks[m_friendURL] = OnReceivedScores;
		
	}
	public static Dictionary<string , IFirebase> friendScoreRequests;
	public static Dictionary<string , Action<IDictionary<string,object>>> friendsCallbacks;
	
	/// <summary>
	/// The snapshot's key is the last path segment, "fb:" plus the id, which matches the map keys.
	/// The first update with data fires the callback once, then unsubscribes and forgets the
	/// request. Updates without data leave the request pending.
	/// </summary>
	public static void OnFriendsScore(object sender, FirebaseChangedEventArgs e){
		if(e.DataSnapshot.Exists){
			string fbId = e.DataSnapshot.Key;
			if(friendsCallbacks.ContainsKey(fbId)){
				friendsCallbacks[fbId]((Dictionary<string,object>)e.DataSnapshot.DictionaryValue);
				friendScoreRequests[fbId].ValueUpdated -= OnFriendsScore;
				friendScoreRequests.Remove(fbId);
				friendsCallbacks.Remove(fbId);
			}
		}
		
	}
	/// <summary>
	/// Instance handlers are removed before the agent is dropped, so stale references stop calling
	/// back. A fresh root reference is used to unauthenticate.
	/// </summary>
	public static void Logout(){
        if(agent != null){
            agent.UnregistedDelegates();
            agent.userFirebase = null;
            agent.scoresFirebase = null;
        }
		agent = null;
        IFirebase f = Firebase.CreateNew(firebaseURL );
        f.UnAuth();
	}
    void UnregistedDelegates(){
        if(scoresFirebase != null){
            scoresFirebase.ValueUpdated -= OnScoreSelfUpdates;
        }
        if(userFirebase != null){
            userFirebase.ValueUpdated -= OnUserValue;
        }
    }
}
