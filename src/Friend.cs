/*
 * A friend's profile and scores. The score dictionary arrives later from FirebaseAgent and stays
 * null until then, so the getters return 0 meanwhile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Friend{
	public string fbId;
	public IDictionary<string,object> scores;
	public string name;
	public string firstName{
		get{
			// Returns the text before the first space, or the whole name if it has no space.
			return name.Split(new char[] { ' ' })[0];
		}
	}
	public string profilePicURL;
	public bool silhouette;
    
    public int GetScoreForLevel(int level){

        if(scores == null) return 0;
        // Keys are "level" plus the number, e.g. level 3 reads "level3"; a missing key gives 0.
        if(scores.ContainsKey("level"+level)){
            return (int)(scores["level"+ level]).ToLong();
        }else{
            return 0;
        }
        
        
    }
    public int levelReached{
        get {
            if(scores == null) return 0;
            return (int)(scores["Count"]).ToLong();
        }
    }
	public void GetScoresFromCloud(){
		Debug.Log ("Get scores for " + name + "  " + fbId);
		FirebaseAgent.GetScoresForFriend(fbId, OnReceivedScores);
	}
	public void OnReceivedScores(IDictionary<string,object> scores){
		Debug.Log ("Recevied scores for " + name + "  "+ fbId);
		this.scores = scores;
		
		
	}
}
