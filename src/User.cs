/*
 * Holds the local player's state (gems, boosters, a stored alternative index and the Facebook id),
 * persisted through Prefs and mirrored to a CloudUser record when one exists. The constructor
 * loads gems and boosters from Prefs or from ServerData start values, pulls cloud data, subscribes
 * to later cloud updates and grants any pending bonus. UpdateCloudUser and UpdateCloudScores push
 * local state up. UpdateUserDataFromCloud and UpdateScoresFromCloud pull it down and overwrite
 * local values; they also run on the main thread whenever the cloud reports new data. Profile
 * fields such as gender and birth year come from the cloud record's profile entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class User
{
		public List<Booster>boosters;
		/// <summary>
		/// -1 means gems were never loaded; it stays so if ServerData.instance is missing at
		/// construction.
		/// </summary>
		private int _gems=-1;
		public Texture profilePic;
		public System.Action<User> onUpdateProfilePic;
		public System.Action<Booster.BoosterType> onUsedBooster;
		public User ()
		{

				// On first run a random alternative in the range 0 to RANDOM_ALTERNATIVE minus one
				// is picked; the setter stores it and hands it to ServerData, and later runs only
				// re-apply the stored value.
				if (!Prefs.HasKey ("aRandom")) {
						aRandom =	Random.Range (0, ServerData.RANDOM_ALTERNATIVE);
				} else {
						ServerData.GetInstance ().UpdateAlternatives (aRandom);
				}

				if (ServerData.instance) {
						if (!Prefs.HasKey ("Gems")) {
								gems = (ServerData.instance.GEMS_AT_START);
								// Only a new player's starting gems are reported to metrics.
								MetricsManager.GetInstance ().NotifyGetGems (gems, "User", "New");
						} else {
								gems = Prefs.GetInt ("Gems", ServerData.instance.GEMS_AT_START);	
						}
				}
				LoadBoostersFromLocal ();
				// Cloud values are loaded after the local ones, so they override gems, boosters
				// and aRandom when present.
				if (cloudUser != null) {
						UpdateUserDataFromCloud ();
						UpdateScoresFromCloud ();
						// These events are static on CloudUser, so each User constructed adds its
						// own pair of handlers.
						CloudUser.onReceivedUserData += OnReceivedCloudUserData;
						CloudUser.onReceivedScoresData += OnReceivedCloudScores;

				}

				CheckBonusCoins ();
		}

		public CloudUser cloudUser {
				get { 
						return CloudUser.currentUser;
				}
		}

		private bool gotInitialCloudUserData {
				get {
						if (cloudUser == null) {
								return false;
						}
						return cloudUser.gotInitialUserData;
				}
		}
		private bool gotInitialCloudScoresData {
				get {
						if (cloudUser == null) {
								return false;
						}
						return cloudUser.gotInitialScoresData;
				}
		}

		public void CheckBonusCoins ()
		{
				// The key is deleted after use so a bonus is granted once; the reward popup shows it.
				if (Prefs.HasKey ("BonusCoins")) {
						int bonus = Prefs.GetInt ("BonusCoins");
						this.gems += bonus;
						Prefs.DeleteKey ("BonusCoins");
						if (PopupPushReward.GetInstance () != null) PopupPushReward.GetInstance ().Show (bonus);
				}
		}

		public int gems {
				get {
						return _gems;
				}
				set {
						
						_gems = value;
						// Every assignment is written straight to Prefs, so the count survives
						// restarts without a separate save.
						Prefs.SetInt ("Gems", _gems);
				}
		}

		public int aRandom {
				get {
						return Prefs.GetInt ("aRandom", 0);
				}
				set {
						Prefs.SetInt ("aRandom", value);
						ServerData.GetInstance ().UpdateAlternatives (value);
				}
		}

		public string fbUserId {
				get {
						return Prefs.GetString ("fbId", string.Empty);
				}
				set {
						Prefs.SetString ("fbId", value);
						// Setting the id also starts a picture fetch; OnReceiveProfilePic stores
						// the result and raises onUpdateProfilePic.
						ProfilePicsManager.instance.GetTextureAsync (value, OnReceiveProfilePic);
				}
		}

		public string name {
				get {
						if (cloudUser != null && cloudUser.ContainsKey ("name")) {
								return cloudUser.Get ("name").ToString ();
						} else {
								return string.Empty;
						}
				}
		}

		public string firstName {
				get {
						// With an empty name this yields an empty string.
						return name.Split (' ') [0];
				}
		}

		public enum Gender
		{
				Male,
				Female,
				Unknown
				
		}

		public bool isFBUser {
				get {
						return !string.IsNullOrEmpty (fbUserId);
				}
		}

		public int levelReached {
				get {
						return LevelPersistence.GetInstance ().lastUnlockedLevel;
				}
		}

		public IList<int> GetScoresList ()
		{
				IList<int> ret = new List<int> ();
				// Levels 1 up to levelReached minus one: levelReached 4 gives the scores of levels
				// 1, 2 and 3.
				for (int i =1; i <levelReached; i++) {
						ret.Add (LevelPersistence.GetInstance ().GetScore (i));
				}
				return (ret);
		}

		/// <summary>
		/// Adds a booster.
		/// </summary>
		/// <param name="boosterType">Booster type.</param>
		/// <param name="amount">Amount.</param>
		public void AddBooster (Booster.BoosterType boosterType, int amount)
		{
				if (boosters == null) {
						boosters = new List<Booster> ();
				}
				for (int i =0; i < boosters.Count; i++) {
						if (boosters [i].boosterType == boosterType) {
								// The entry is copied out, changed and written back to its slot,
								// so the update holds whether Booster is a value or a reference
								// type.
								Booster b = boosters [i];
								b.amount += amount;
								boosters [i] = b;
								SaveBoostersLocal ();
								return;
						}
				}
				Booster b2 = new Booster ();
				b2.boosterType = boosterType;
				b2.amount = amount;
				boosters.Add (b2);

				SaveBoostersLocal ();
		}

		public int GetBoosterCount (Booster.BoosterType boosterType)
		{
				if (boosters == null) {
						return 0;
				}
				for (int i =0; i < boosters.Count; i++) {
						if (boosters [i].boosterType == boosterType) {
								return boosters [i].amount;
						}
				}
				return 0;
		}

		public bool UseBooster (Booster.BoosterType boosterType)
		{			
				if (this.boosters == null) {
						return false;
				}
				for (int i =0; i < boosters.Count; i++) {
						if (boosters [i].boosterType == boosterType) {
								
								// A matching entry with no stock does not end the search; the
								// result is false unless some entry of that type has stock, and
								// onUsedBooster fires only on success.
								if (boosters [i].amount > 0) {
										Booster b = boosters [i];
										b.amount--;
										boosters [i] = b;
										SaveBoostersLocal ();
										if (onUsedBooster != null) {
												onUsedBooster (boosterType);
										}
										return true;
								} 
						}
				}
				return false;
		}

		private void OnReceiveProfilePic (Texture texture)
		{
				profilePic = texture;
				if (onUpdateProfilePic != null) {
						onUpdateProfilePic (this);
				}
		}

		public ArrayList BoostersToHashtable ()
		{
				ArrayList ret = new ArrayList ();
				// boosters must already be set; there is no null check here.
				for (int i =0; i<boosters.Count; i++) {
						ret.Add (boosters [i].ToHashtable ());
				}
				return ret;
		}

		public string BoostersToJson ()
		{
				return MiniJSON.jsonEncode (BoostersToHashtable ());
		}

		public void SaveBoostersLocal ()
		{
				Prefs.SetString ("BoosterData", BoostersToJson ());
		}

		public void FillMissingBoosters ()
		{
				List<Booster> atStart = ServerData.instance.boostersAtStart;
				// Gives a loaded list every start booster type it lacks, at its start amount, and
				// reports each grant to metrics; boosters must not be null.
				foreach (Booster booster in atStart) {
						bool contains = false;
						foreach (Booster existingBooster in boosters) {
								if (existingBooster.boosterType == booster.boosterType) {
										contains = true;
										break;
								}
						}

						if (!contains) {
								boosters.Add (booster);
								MetricsManager.GetInstance ().NotifyGetBooster (booster.boosterType, booster.amount, "New");
						}
				}
		}

		/// <summary>
		/// Loads the boosters from local storage with persistence.
		/// </summary>
		public void LoadBoostersFromLocal ()
		{
				if (Prefs.HasKey ("BoosterData")) {
						LoadBoostersFromJson (Prefs.GetString ("BoosterData"));
						// Fill before saving so that the added types are persisted too.
						FillMissingBoosters ();
						SaveBoostersLocal ();
				} else {
						if (ServerData.instance != null) {
								boosters = ServerData.instance.boostersAtStart;
								foreach (Booster booster in ServerData.instance.boostersAtStart) {
										MetricsManager.GetInstance ().NotifyGetBooster (booster.boosterType, booster.amount, "New");
								}
								SaveBoostersLocal ();
						}	
				}
		}

		public void LoadBoostersFromJson (string json)
		{
				ArrayList ar = (ArrayList)MiniJSON.jsonDecode (json);
				// If the JSON cannot be decoded, the current boosters are kept.
				if (ar == null) {
						return;
				}
				
				boosters = new List<Booster> ();
				foreach (object b in ar) {
						boosters.Add (new Booster ((Hashtable)b));
				}
		}

		public void Clear ()
		{
				// The setter writes 0, then the key is removed, so the next User built treats the
				// player as new and grants GEMS_AT_START.
				gems = 0;
				Prefs.DeleteKey ("Gems");
				boosters = null;
				Prefs.DeleteKey ("BoosterData");
				LevelPersistence.GetInstance ().Clear ();
		}

		public void UpdateUserDataFromCloud ()
		{
				Debug.LogWarning ("UpdateUserDataFromCloud");
				if (cloudUser != null) {
						if (cloudUser.ContainsKey ("gems")) {
								// Cloud numbers go through ToLong and are then narrowed to int.
								gems = (int)UVUtil.ToLong (cloudUser.Get ("gems"));
						}
						if (cloudUser.ContainsKey ("boosters")) {
								LoadBoostersFromJson (cloudUser.Get ("boosters").ToString ());
						}
						if (cloudUser.ContainsKey ("aRandom")) {
								aRandom = (int)UVUtil.ToLong (cloudUser.Get ("aRandom"));
						}	
				}	
		}

		public void UpdateScoresFromCloud ()
		{
				if (cloudUser == null) {
						return;
				}
				if (cloudUser.scores == null) {
						return;
				}
				LevelPersistence.GetInstance ().UpdateDataFromCloudScores (cloudUser.scores);
		}

		public void UpdateAllFromCloud ()
		{
				UpdateUserDataFromCloud ();
				UpdateScoresFromCloud ();
		}

		public IEnumerator WaitForInitialCloudData ()
		{
				Debug.Log ("Wait for cloud Data");
				// Ends once both initial data sets have arrived, or on an authentication error;
				// with no cloud user both flags read false, so only the error ends it.
				while ((!gotInitialCloudUserData ||
						!gotInitialCloudScoresData) && !CloudUser.authenticationError) {
						yield return true;
				}
				Debug.Log ("Done Waiting");
		}

		public void UpdateCloudUser ()
		{
				if(ServerData.debugLog){
						Debug.Log ("UpdateCloudUser");
				}
				if (cloudUser == null) {
						return;
				}
				// FillMissingBoosters runs after the boosters JSON is set here, so types it adds
				// reach the cloud record only on a later call.
				cloudUser.Set ("gems", gems);
				cloudUser.Set ("boosters", BoostersToJson ());
				cloudUser.Set ("aRandom", aRandom);
				cloudUser.Set ("fbid", fbUserId);
				FillMissingBoosters ();
				Debug.LogWarning ("Saving User to cloud");
				cloudUser.SaveUserToCloud ();
				
		}

		public void UpdateCloudScores ()
		{
				Debug.LogWarning ("Update Cloud Scores");
				if (cloudUser == null) {
						return;
				}
				cloudUser.scores = LevelPersistence.GetInstance ().GetScoresDictionary ();
				cloudUser.SaveScoresToCloud ();
		}

		public void UpdateCloudUserAndScores ()
		{
				UpdateCloudUser ();
				UpdateCloudScores ();
		}

		private Dictionary<string,string>profile {
				get {
						// As read back from the cloud record, the profile holds objects.
						object stored = cloudUser.Get ("profile");
						IDictionary<string,object> values = stored as IDictionary<string,object>;
						if (values == null) {
								// A value that is not an object dictionary is taken as the string
								// form that UpdateFBProfile stores; anything else gives null,
								// which GetDataValueForKey turns into an empty string.
								return stored as Dictionary<string,string>;
						}
						Dictionary<string,string> read = new Dictionary<string,string> ();
						foreach (KeyValuePair<string,object> kv in values) {
								read [kv.Key] = kv.Value == null ? string.Empty : kv.Value.ToString ();
						}
						return read;
				}
		}

		public Gender gender {
				get {
						if (cloudUser == null || cloudUser.Get ("profile") == null) {
								
								Debug.Log ("Unknown Gender");
								return Gender.Unknown;
						}
						string gender = GetDataValueForKey (profile, "gender");
			
						if (string.IsNullOrEmpty (gender)) {
								return Gender.Unknown;
						}
						// The match is exact and case-sensitive, so "Male" gives Unknown.
						if (gender == "male") {
								return Gender.Male;	
						}
						if (gender == "female") {
								return Gender.Female;	
						}
						return Gender.Unknown;
				}
		}

		public int birthYear {
				get {
						if (cloudUser == null || cloudUser.Get ("profile") == null) {
								return 0;
						}
			
						// A missing birthday is an empty string and returns 0 at the length check.
						string birthdayStr = GetDataValueForKey (profile, "birthday");
						if (birthdayStr.Length < 4)
								return 0;
						// The last four characters are parsed as the year, so a value shaped
						// MM/DD/YYYY gives its YYYY part; a failed parse leaves 0.
						birthdayStr = birthdayStr.Substring (birthdayStr.Length - 4);
						int year = 0;
						int.TryParse (birthdayStr, out year);
						return year;
				}
		}
		
		private string GetDataValueForKey (Dictionary<string,string> dict, string key)
		{
				if (dict == null) {
						return string.Empty;	
				}
				string outValue;
				if (dict.TryGetValue (key, out outValue)) {
						return outValue;
				}	
				return string.Empty;
		}

		public void UpdateFBProfile (Dictionary<string,string> profile)
		{
				if(ServerData.debugLog){
						Debug.Log ("UpdateFBProfile");
				}
				if (profile == null) {
						return;
				}
				if (cloudUser == null) {
						return;
				}
				// The name becomes a top-level field, and name, pictureURL and facebookId are
				// removed from the caller's own dictionary before the rest is stored as profile.
				if (profile.ContainsKey ("name")) {
						cloudUser.Set ("name", profile ["name"]);
						profile.Remove ("name");
				}
		
				if (profile.ContainsKey ("pictureURL")) {
						profile.Remove ("pictureURL");
				}
		
				if (profile.ContainsKey ("facebookId")) {
						profile.Remove ("facebookId");
				}

				cloudUser.Set ("profile", profile);

				cloudUser.SaveUserToCloud ();
		}

		private void OnReceivedCloudUserData ()
		{
				// The pull is queued through Threadlock to run on the main thread rather than
				// inside the event handler.
				Threadlock.GetInstance ().RunOnMainThread (delegate() {
						UpdateUserDataFromCloud ();
				});
	        
		}

		private void OnReceivedCloudScores ()
		{
				Threadlock.GetInstance ().RunOnMainThread (delegate() {
						UpdateScoresFromCloud ();
				});
		}
}
