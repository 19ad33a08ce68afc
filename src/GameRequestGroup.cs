/*
 * Bundles game requests of one kind so they can be claimed together. Add appends a request and
 * takes its type as the group's type, and energy sums the requests' energy. The three array
 * properties give de-duplicated sender ids, names and request ids. Do acts on the group by type:
 * life and untyped requests are claimed one by one while the energy system accepts them, then the
 * claimed ones are deleted and each Facebook sender gets a life back. Life-request groups are all
 * marked used, answered with lives and deleted, and the group itself is flagged used after either
 * branch.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

public class GameRequestGroup
{
		public List<GameRequest> requests;
		public GameRequest.RequestType type;
		public bool used;

		public int energy {
				get {
						if (requests == null) {
								return 0;
						}

						int total = 0;
						for (int i=0; i<requests.Count; i++) {
								total += requests [i].energy;
						}
						return total;
				}
		}
	
		public void Add (GameRequest request)
		{
				if (requests == null) {
						requests = new List<GameRequest> ();
				}
				// Each added request overwrites the type, so the group's type is that of its last
				// request; mixing Life and None is harmless because Do treats them alike.
				type = request.type;
				requests.Add (request);
		}

		public string[] fbIds {
				get {
						List<string> arr = new List<string> ();
						foreach (GameRequest request in requests) {
								// Only requests that came through Facebook give an id, kept in
								// order of first appearance.
								if (!request.fbRequest) {
										continue;
								}
								if (arr.Contains (request.fbId)) {
										continue;
								}
								arr.Add (request.fbId);
						}
						return arr.ToArray ();
				}
		}
		
		public string[] names {
				get {
						List<string> arrNames = new List<string> ();
						List<string> arrIds = new List<string> ();
						foreach (GameRequest request in requests) {
								// Names are de-duplicated by fbId rather than by name, so two
								// requests from one sender yield a single name; non-Facebook
								// requests are included too.
								if (arrIds.Contains (request.fbId)) {
										continue;
								}
								arrIds.Add (request.fbId);
								arrNames.Add (request.name);
						}
						return arrNames.ToArray ();
				}
		}
		
		public string[] requestIds {
				get {
						List<string> arr = new List<string> ();
						foreach (GameRequest request in requests) {
								if (arr.Contains (request.id)) {
										continue;
								}
								arr.Add (request.id);
						}
						return arr.ToArray ();
				}
		}

		public void Do ()
		{
				if(ServerData.debugLog){
						Debug.Log ("request type : " + type);
				}
				switch (type) {
				case GameRequest.RequestType.Life:
				case GameRequest.RequestType.None:
						List<string> ids = new List<string> ();
						List<string> senders = new List<string> ();
						foreach (GameRequest request in requests) {
								// The first refusal ends the loop, so with five requests and room
								// for three, only the first three are marked used and the other
								// two stay for a later group.
								if (EnergySystem.instance.GetEnergy ()) {
										request.used = true;
										ids.Add (request.id);
										if (request.fbRequest && !senders.Contains (request.fbId)) {
												senders.Add (request.fbId);
										}
                                }
                                else {
										break;
								}
						}
						// Deletes and replies cover only the claimed requests.
						if (ids.Count > 0) {
								UserManager.instance.DeleteRequests (ids.ToArray ());
								UserManager.instance.SendLife (senders.ToArray ());
								MetricsManager.GetInstance ().NotifyGetLives (ids.Count, "Group Request");
						}
						break;
				case GameRequest.RequestType.RequestLife:
						foreach (GameRequest request in requests) {
								request.used = true;
						}
						UserManager.instance.SendLife (fbIds);
						UserManager.instance.DeleteRequests (requestIds);
						break;
				}
				used = true;
		}

		public override string ToString ()
		{
				// For energy 3 and names Ann and Bob this gives "Energy:3  Ann ,Bob ,".
				string str = "Energy:" + energy + "  ";
				foreach (string s in names) {
						str += s + " ,";
				}
				return str;
		}
}
