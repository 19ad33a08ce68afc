/*
 * A lives request between players, built either from a request dictionary or from explicit fields,
 * that knows how to act on itself. Do spends or returns lives through EnergySystem and UserManager
 * and marks the request used when it is consumed. energy reports how many lives accepting it
 * yields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GameRequest {

	public RequestType type;
	public string fbId,name,id;
	public DateTime time;
	public bool fbRequest;
	public bool used;
    public GameRequest(Dictionary<string,object>data, bool fbRequest = true){
        type = RequestType.None;
        // Only the keys "created_time", "from", "id" and "data" are read and others are skipped. A
        // "data" value other than "Life" or "RequestLife" leaves type at None.
        foreach(KeyValuePair<string,object> kv in data){
            this.fbRequest = fbRequest;
            switch(kv.Key){
                case "created_time":
                    // Convert.ToDateTime parses the text using the current culture's rules.
                    time = Convert.ToDateTime(kv.Value.ToString());
                    break;
                case "from":
                    foreach(KeyValuePair<string,object> kv2 in kv.Value as Dictionary<string,object>){
                        switch(kv2.Key){
                            case "id":
                                fbId = kv2.Value.ToString();
                                break;
                            case "name":
                                name = kv2.Value.ToString();
                                break;
                        }
                    }
                    break;
                case "id":
                    id = kv.Value.ToString();
                    break;
                case "data":
                    switch(kv.Value.ToString()){
                        case "Life":
                            type = RequestType.Life;
                            break;
                        case "RequestLife":
                            type = RequestType.RequestLife;
                            break;
                    }
                    break;
            }
        }
        
    } 
    
	public GameRequest(DateTime time,string requestId,string fbid,string name,RequestType type,bool fbRequest = false){
	
		this.time = time;
		this.id =requestId;
		this.fbId = fbid;
		this.name = name;
		this.type = type;
        this.fbRequest = fbRequest;
	}

    public enum RequestType { Life, RequestLife,Invite, None }

	public override string ToString(){		
		return string.Format("From {0}  {1} at {2}", name, type, time);
	}

	public void Do(){
		switch(type){
            // None is treated as a life gift. A life is taken only when GetEnergy succeeds, and
            // only then is the request consumed; either way one life is sent back to the sender.
            case RequestType.Life:
            case RequestType.None:
			if(EnergySystem.instance.GetEnergy()){//Get life if you can use it
				used = true;
				UserManager.instance.DeleteRequest(this);
				MetricsManager.GetInstance().NotifyGetLives(1, "Request");
			}
			UserManager.instance.SendLife(new string[]{fbId});//REturn a life
			break;
		// A request for a life is answered by sending one, and the request is always consumed.
		case GameRequest.RequestType.RequestLife:
			UserManager.instance.SendLife(new string[]{fbId});
			used = true;
			UserManager.instance.DeleteRequest(this);
			break;
		}
        
        
        
	}

	public int energy{
		get{
			switch(type){
				case RequestType.Life:
				case RequestType.None:
					return 1;
				default:
					return 0;
			}
		}
	}
}
