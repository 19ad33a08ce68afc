/*
 * Drives the scrolling level map: it builds world groups from the scene's Worlds container, places
 * the camera on a level, and streams world sections in and out as the camera moves. Show and Hide
 * switch the canvas on and off and play the in and out animation clips. Level data arriving from
 * UserManager rebuilds the player and friend avatars. After a game, AnimateLevelProgression runs
 * the completion, walk and unlock steps in order, and OnLevelClick loads the chosen level's board
 * and opens the play popup. Most level lookups go through worldGroups, so Setup must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;


using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MapPanel : MonoBehaviour {

	/// <summary>
	/// Filled only by GetInstance through MakeInstance; Awake does not assign it.
	/// </summary>
	private static MapPanel instance;
	public static bool instanciated = false;

	public Action<int> onLevelLoad;

	public CameraScroller camScroller;

	public List<MapWorldGroup> worldGroups;
	public List<MapAvatar> friendAvatars;
	
	public Action onShow, onHide;
	
	public bool isHidden = true;
	public bool isHiding = false;
	public bool inAnimation = false;
	public bool awaken = false;
	public bool menuActive = false;
	public bool ready = false;

	MapAvatar me;

	Transform topMarker, bottomMarker;

	Canvas canvas;

	/// <summary>
	/// Incremented by each ScrollToLevelDo call; only the call holding the newest value turns input
	/// back on when its scroll ends.
	/// </summary>
	int serial;

	EventSystem evtSys;

	int serialLoad = 0;

	/// <summary>
	/// Highest toLevel across all groups, so it is 0 when the list is empty.
	/// </summary>
	int numberOfLevels {
		get {
			if(worldGroups == null) {
				Debug.LogError("Null : worldGroups");
			}
			int n = 0;
			foreach(MapWorldGroup worldGroup in worldGroups) {
				n = Mathf.Max(worldGroup.toLevel, n);
			}
			return n;
		}
	}

	public static MapPanel GetInstance()
	{
		// Outside play mode this returns null, so calls made in the editor never add a component.
		if (!Application.isPlaying)
		{
			return null;
		}

		if (instance == null)
		{
			instance = MakeInstance();
		}

		return instance;
	}


	private static MapPanel MakeInstance()
	{
		// Adds a new MapPanel to the scene object named Panel_Map; adding the component runs its
		// Awake and thus Setup.
		GameObject go = GameObject.Find("Panel_Map");
		if (go == null)
		{
			Debug.LogError("menu not found!");
			return null;
		}
		MapPanel result = go.AddComponent<MapPanel>();
		return result;
	}

	void Awake() {
		instanciated = true;
		Setup();
	}

	private bool firstShow = true;

	void Setup() {
		if(ready) {
			return;
		}
		// The canvas sits on the parent object, which BaseShow activates and Disable deactivates.
		canvas = transform.parent.gameObject.GetComponent<Canvas>();
		GameObject levelsContainer = GameObject.Find("CanvasMap/Panel_Map/Worlds");
		camScroller = GameObject.Find("MapCamera").GetComponent<CameraScroller>();

		// OnScroll is subscribed here but ignores calls until Show sets menuActive.
		camScroller.onScroll += OnScroll;
		// The camera's Top and Bottom children bound the visible band that every visibility check
		// measures against.
		foreach(Transform child in camScroller.transform) {
			if(child.name == "Top") {
				topMarker = child;
			}
			if(child.name == "Bottom") {
				bottomMarker = child;
			}
		}
		
		isHidden = true;
		isHiding = false;
		awaken = true;
		
		worldGroups = new List<MapWorldGroup>();

		foreach(Transform child in levelsContainer.transform) {
			SetupGroup(child);
		}

		if(UserManager.instance != null) {
			UserManager.instance.onReceiveLevelData += OnReceiveLevelData;
		}

		// The panel starts in its hidden pose, so the first Show plays the in clip.
		PlayHideAnimation();
	}

	void SetupGroup(Transform groupTransform) {
		// The group number follows the Levels prefix in the object name, e.g. Levels3 gives 3; a
		// non-numeric suffix makes int.Parse throw.
		int n = int.Parse(groupTransform.gameObject.name.Substring("Levels".Length));
		MapWorldGroup worldGroup = groupTransform.gameObject.AddComponent<MapWorldGroup>();
		worldGroup.index = n;
		if(worldGroups == null) {
			worldGroups = new List<MapWorldGroup>();
		}
		worldGroups.Add(worldGroup);
		// Clicks from every world in the group end up in OnLevelClick.
		worldGroup.onLevelClick += OnLevelClick;
		worldGroup.Setup();
	}


        public void Show(LevelSelect.UnlockAnimation unlockAnimation = null)
	{

		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		AudioManager.instance.Play(SoundEvent.MapMusic,1f);

		if(unlockAnimation == null) {
			UpdateButtons();
		}

		canvas.enabled = true;
		// menuActive must be true before the jumps below, because OnScroll returns early otherwise
		// and no world would be streamed in.
		menuActive = true;

		int lastUnlockedLevel = LevelPersistence.GetInstance().lastUnlockedLevel;

		BaseShow();

		// The first Show centres on the furthest unlocked level; later ones return to the level
		// last played.
		if(firstShow) {
			JumpToLastLevel();
			firstShow = false;
		} else {
			JumpToLevel(LevelPersistence.GetInstance().lastPlayedLevel);
		}

		// A negative velocity makes DoLoad keep worlds from two below to one above the first
		// visible unloaded world.
		OnScroll(-80f);

		MapHUD.GetInstance().Show();
		// The player avatar is made once; without a user profile it is skipped with a warning.
		if(me == null) {
			if(UserManager.instance.me != null) {
				CreateMe(lastUnlockedLevel);
			} else {
				Debug.LogWarning("Null me");
			}
		}
		FillFriendsPositions();
	}

	public void Hide() {
		menuActive = false;
		BaseHide();
	}

	public void ScrollToLastLevel() {
		StartCoroutine(ScrollToLevelDo(LevelPersistence.GetInstance().lastUnlockedLevel));
	}

	public void JumpToLastLevel() {
		JumpToLevel(LevelPersistence.GetInstance().lastUnlockedLevel);
	}

	public void JumpToLevel(int level) {
		// Levels past the last group clamp to the final level, e.g. with 120 levels a request for
		// 130 jumps to level 120's button.
		if(level <= numberOfLevels) {
			Vector3 buttonPosition = GetButtonPosition(level);
			camScroller.JumpTo(buttonPosition);
		} else {
			Vector3 buttonPosition = GetButtonPosition(numberOfLevels); 
			camScroller.JumpTo(buttonPosition);
		}
		OnScroll(-80f);
	}

	public void ScrollToLevel(int level) {
		StartCoroutine(ScrollToLevelDo(level));
	}

	public void UpdateButtons() {
		foreach(MapWorldGroup worldGroup in worldGroups) {
			worldGroup.UpdateButtons();
		}
	}

	public void AnimateLevelProgression(LevelSelect.UnlockAnimation unlockAnimation) {
		// Only a target above level 1 starts the sequence, but the static pending animation is
		// cleared in both cases, so it is consumed once.
		if(unlockAnimation.toLevel > 1) {
			StartCoroutine(DoLeveAnimation(unlockAnimation));
		}
		LevelSelect.unlockAnimation = null;
	}

	private IEnumerator DoLeveAnimation(LevelSelect.UnlockAnimation unlockAnimation) {
		Debug.LogWarning(unlockAnimation.ToString());
		if(!unlockAnimation.win) 
			yield break;
		// inAnimation makes OnLevelClick ignore clicks until the sequence ends.
		inAnimation = true;

		SetupBeforeAnimation(unlockAnimation);

		yield return new WaitForSeconds(0.100f);
		
		// Waits frame by frame while MenuManager reports popups, passing MapHUD in the list
		// argument.
		while (MenuManager.GetInstance().HasPopups(new List<Menu>() { MapHUD.GetInstance() })) {
			yield return true;
		}

		yield return StartCoroutine(DoComplete(unlockAnimation));
		// Walk, scroll and button change happen only when a level was unlocked; the scroll
		// coroutine is not awaited, so ChangeState runs while the camera is still moving.
		if(unlockAnimation.unlockedLevel) {
			yield return StartCoroutine(DoWalk(unlockAnimation.toLevel));
			ScrollToLevel(unlockAnimation.toLevel);
			MapButton button = GetButton(unlockAnimation.toLevel);
			if(button != null) {
				yield return StartCoroutine(GetButton(unlockAnimation.toLevel).ChangeState());
			}
		}
		
		yield return new WaitForSeconds(1f * Time.timeScale);
		// inAnimation is cleared before the next level is opened, since OnLevelClick returns early
		// while it is set.
		inAnimation = false;
		if(unlockAnimation.openNextLevel) {
			OnLevelClick(unlockAnimation.completedLevel + 1);
		}
	}

	public void SetupBeforeAnimation(LevelSelect.UnlockAnimation unlockAnimation) {
		JumpToLevel(unlockAnimation.completedLevel);
		OnScroll(-10f);
		foreach(MapWorldGroup worldGroup in worldGroups) {
			worldGroup.SetupBeforeAnimation(unlockAnimation);
		}
	}

	private IEnumerator DoComplete(LevelSelect.UnlockAnimation unlockAnimation) {
		foreach(MapWorldGroup worldGroup in worldGroups) {
			yield return StartCoroutine(worldGroup.DoComplete(unlockAnimation));
		}
	}

	private IEnumerator DoWalk(int level) {
		// Past the last level there is no avatar slot, and without a user profile there is no
		// avatar, so nothing walks.
		if(level > numberOfLevels || me == null) {
			yield break;
			}
		yield return true;
		// Duration and elapsed time both use scaled time and the Hermite parameter runs from 0
		// towards 1; the final assignment after the loop snaps to the exact target, because the
		// last frame stops short of 1.
		float duration = 0.83f*Time.timeScale;
		float startTime = Time.time;
		Vector3 startPos = me.transform.position;
		while (Time.time - startTime < duration) {
			me.transform.position = MathfxUV.Hermite(startPos, GetAvatarPosition(level), (Time.time - startTime)/duration);
			// The local z is pinned to -700 on every frame, as the interpolation between world
			// positions would otherwise move it.
			me.transform.localPosition = new Vector3(me.transform.localPosition.x, me.transform.localPosition.y, -700);
			yield return true;
		}
		me.transform.position = GetAvatarPosition(level);
		me.transform.localPosition = new Vector3(me.transform.localPosition.x, me.transform.localPosition.y, -700);

	}

	public void OnLevelClick(int level) {
		// Guards run in order: out of range, animation running, locked (ignored in the editor),
		// then no energy, which opens the energy popup instead.
		if(level > numberOfLevels) {
			return;
		}
		if(inAnimation) {
			return;
		}

		if(LevelPersistence.GetInstance() == null) {
			Debug.LogError("Null Level Persistance");
		}

		if(LevelPersistence.GetInstance().IsLocked(level) && !Application.isEditor) {
			Debug.Log("Locked Level");
			return;
		}

		if(EnergySystem.instance != null) {
			if(EnergySystem.instance.energyLeft <= 0) {
				EnergyPopup.GetInstance().Show();
				return;
			}
		} else {
			Debug.LogError("Null Energy System");
		}

		WinLosePopup.SetOnPlay(OnPlay);
		WinLosePopup.SetOnBack(OnWinLoseClose);
        BoardStateSerializer serializer = new BoardStateSerializer();
		if(ServerData.instance == null) {
			Debug.LogError("Null SERVERDATA");
		}
		// Resources.Load takes a path relative to a Resources folder without extension, so the
		// Assets/Resources/ prefix and the last four characters are cut, e.g.
		// Assets/Resources/A/B.abc becomes A/B.
		string path = LevelPersistence.GetPathForLevel(ServerData.instance.path, level).Substring("Assets/Resources/".Length);
		Debug.Log("Path for level : " + path);
		path = path.Substring(0, path.Length-4);//Remove extension
        TextAsset textAsset = (TextAsset)Resources.Load(path);
        // If the level is missing under the server path, the base path is tried; if both miss, the
        // more-levels popup is shown instead of the board.
        if(textAsset == null) {
        	path = LevelPersistence.GetPathForLevel(ServerData.instance.basePath, level).Substring("Assets/Resources/".Length);
			path = path.Substring(0, path.Length-4);//Remove extension
	        textAsset = (TextAsset)Resources.Load(path);
        }
        if(textAsset == null) {
        	MoreLevelsSoonPopup.GetInstance().Show();
        } else {
	        // The board is read from the asset's bytes and handed to the popup; pressing play
	        // there goes through OnPlay.
	        Stream stream = new MemoryStream(textAsset.bytes);
	        BoardState state = serializer.Load(stream);
	        WinLosePopup.GetInstance().Show(level, true, state, true);
	    }
    }

    public MapButton GetButton(int level) {
    	foreach(MapWorldGroup group in worldGroups) {
    		if(group.InRange(level)) {
    			return group.GetButton(level);
    		}
    	}
    	return null;
    }

    /// <summary>
    /// A level outside every group resolves to the highest toLevel seen, e.g. groups ending at 40
    /// and 80 turn a request for 95 into level 80's position; the single recursion relies on that
    /// highest level lying inside its own group's range.
    /// </summary>
    public Vector3 GetButtonPosition(int level) {
    	int n = 0;
    	foreach(MapWorldGroup group in worldGroups) {
    		if(group.InRange(level)) {
    			return group.GetButtonPosition(level);
    		}
    		n = Mathf.Max(n, group.toLevel);
    	}
    	return GetButtonPosition(n);
    }

    /// <summary>
    /// Same fallback as GetButtonPosition, but reading avatar slots.
    /// </summary>
    public Vector3 GetAvatarPosition(int level) {
    	int n = 0;
    	foreach(MapWorldGroup group in worldGroups) {
    		if(group.InRange(level)) {
    			return group.GetAvatarPosition(level);
    		}
    		n = Mathf.Max(n, group.toLevel);
    	}
    	return GetAvatarPosition(n);
    }
    

	private void OnPlay(int level) {
		// The panel begins hiding before onLevelLoad listeners run.
		Hide();
		if(onLevelLoad != null) {
			onLevelLoad(level);
		}
	}

	private void OnWinLoseClose() {
		MapHUD.GetInstance().Show();
	}

	private void OnReceiveLevelData() {
		UpdateButtons();
		if(me != null) {
			// The old avatar is destroyed at once so the coroutine's CreateMe starts from none;
			// the coroutine starts only on an active object, as Unity does not run coroutines on
			// inactive ones.
			DestroyImmediate(me.gameObject);
		}
		if(gameObject.activeSelf) {
			try {
				StartCoroutine(ReceiveLevelDataDo());
			} catch(System.Exception exc) {
				Debug.LogWarning("Recevide Data but with exception : " + exc.ToString());
			}
		}
	}

	private IEnumerator ReceiveLevelDataDo() {
		int level = LevelPersistence.GetInstance().lastUnlockedLevel;
		CreateMe(level);
		FillFriendsPositions();
		yield return new WaitForSeconds(1f);
		JumpToLastLevel();
		OnScroll(-80f);
	}


	private void CreateMe(int level) {
		me = new MapAvatarFactory().CreateAvatar(true, new string[] {UserManager.instance.me.name}, new string[] {UserManager.instance.me.fbUserId}, level);
	}
	    
	public void BaseShow()
	{	
		transform.parent.gameObject.SetActive(true);
		
		isHidden = false;
		isHiding = false;
		PlayInAnimation();
		
		if(GetComponent<AudioSource>() != null)
			GetComponent<AudioSource>().Play();

		if(onShow != null) {
			onShow();
		}
	}
	    
	public void BaseHide()
	{
		isHiding = true;
		PlayHideAnimation();
		
		if(gameObject.activeSelf) {
			// Disable ends by deactivating the parent; when this object is already inactive, that
			// teardown is skipped.
			StartCoroutine(Disable());
		}

		if(onHide != null) {
			onHide();
		}
	}

	void PlayHideAnimation()
	{
		if (GetComponent<Animation>() != null)
		{
			foreach(AnimationState state in GetComponent<Animation>()) {
				// Every clip whose name contains _OUT, in any letter case, is played;
				// PlayInAnimation does the same for _IN.
				if(state.name.ToUpper().Contains("_OUT")) {
					GetComponent<Animation>().Play(state.name);
				}
			}
		}
	}

	void PlayInAnimation()
	{
		if (GetComponent<Animation>() != null)
		{
			foreach(AnimationState state in GetComponent<Animation>()) {
				if(state.name.ToUpper().Contains("_IN")) {
					GetComponent<Animation>().Play(state.name);
				}
			}
		}	
	}

	IEnumerator Disable()
	{
		isHiding = false;

		// The short wait lets the out clip start before the groups, canvas and parent are switched
		// off.
		yield return new WaitForSeconds(0.1f);	

		foreach(MapWorldGroup group in worldGroups) {
			group.Disable();
		}
		
		canvas.enabled = false;

		isHidden = true;
		
		gameObject.transform.parent.gameObject.SetActive(false);
	}

	void FillFriendsPositions() {
		// With no friend list the current friend avatars stay; otherwise all are killed and
		// rebuilt.
		if(UserManager.instance.friends == null) {
			return;
		}
		if(friendAvatars != null) {
			for(int i = 0; i < friendAvatars.Count; ++i) {
				friendAvatars[i].Kill();
			}
		}
		friendAvatars = new List<MapAvatar>();
		MapAvatarFactory factory = new MapAvatarFactory();

		// Friends on the same level share one avatar: friends at levels 5, 5 and 9 give one avatar
		// at 5 with two names and one at 9.
		Dictionary<int, List<string>> friendsPerLevel = new Dictionary<int, List<string>>();
		foreach(KeyValuePair<string, Friend> friend in UserManager.instance.friends) {
			int level = friend.Value.levelReached;
			if(!friendsPerLevel.ContainsKey(level)) {
				friendsPerLevel[level] = new List<string>();
			}
			friendsPerLevel[level].Add(friend.Value.fbId);
		}

		foreach(KeyValuePair<int, List<string>> levelUsers in friendsPerLevel) {
			string[] names = new string[levelUsers.Value.Count];
			for(int i = 0; i < levelUsers.Value.Count; ++i) {
				// Each stored fbId is used as the key into the friends dictionary, so names stay
				// parallel to the id array passed to the factory.
				names[i] = UserManager.instance.friends[levelUsers.Value[i]].name;
			}
			int lastUnlockedLevel = levelUsers.Key;
			if(lastUnlockedLevel > 0) {
				// Levels of 0 or below are skipped, and a zero button position counts as a missing
				// button.
				if(GetButtonPosition(lastUnlockedLevel) != Vector3.zero) {
					friendAvatars.Add(factory.CreateAvatar(false, names, levelUsers.Value.ToArray(), lastUnlockedLevel));
				} else {
					Debug.LogWarning("Missing button for level " + lastUnlockedLevel);
				}
			}
		}
	}	

	IEnumerator ScrollToLevelDo(int level) {
		Debug.Log("Scroll to level " + level);
		evtSys = EventSystem.current;
		// Input is off while the camera scrolls.
		evtSys.enabled = false;

		level = Mathf.Min(level, numberOfLevels);
		// Example: call A takes 1 and call B takes 2; when A's scroll ends serial is 2, so A
		// leaves input off and only B turns it back on.
		int ser = ++serial;

		Vector3 goal = GetButtonPosition(level);

		Debug.LogWarning("Scroll To Level : " + level + "   " + goal.y.ToString("0.0000"));
		yield return StartCoroutine(camScroller.ScrollTo(goal));

		if(ser != serial) {
			yield break;
		}

		if(evtSys != null) {
			evtSys.enabled = true;
		}
	}

	/// <summary>
	/// Shows every world whose number lies in a window around baseWorld and hides the rest: a
	/// positive velocity keeps baseWorld-1 to baseWorld+2, e.g. 4 to 7 for base 5; any other
	/// velocity keeps baseWorld-2 to baseWorld+1.
	/// </summary>
	void DoLoad(int baseWorld, float velocity) {
		foreach(MapWorldGroup group in worldGroups) {
			if(velocity > 0) {
				for(int i = group.worlds.Count-1; i >= 0; --i) {
					if(Mathf.Clamp(group.worlds[i].worldNum, baseWorld-1, baseWorld+2) == group.worlds[i].worldNum) {
						if(!group.worlds[i].live) {
							group.worlds[i].Show();
						}
					} else {
						if(group.worlds[i].live) {
							group.worlds[i].Hide();
						}
					}
				}
			} else {
				for(int i = 0; i < group.worlds.Count; ++i) {
					if(Mathf.Clamp(group.worlds[i].worldNum, baseWorld-2, baseWorld+1) == group.worlds[i].worldNum) {
						if(!group.worlds[i].live) {
							group.worlds[i].Show();
						}
					} else {
						if(group.worlds[i].live) {
							group.worlds[i].Hide();
						}
					}
				}
			}
		}
	}


	void OnScroll(float velocity) {
		if(!menuActive) {
			return;
		}
		int load = -1;

		// Stops at the first world that is within the view band but not live; groups before it get
		// their own OnScroll, while that group and later ones do not, and DoLoad then re-centres
		// the window on it.
		foreach(MapWorldGroup worldGroup in worldGroups) {
			for(int i = 0; i < worldGroup.worlds.Count; ++i) {
				float value = worldGroup.worlds[i].VisibleDistance(bottomMarker, topMarker);
				if(value == 0 && !worldGroup.worlds[i].live) {
					load = worldGroup.worlds[i].worldNum;
					break;
				}
			}
			if(load != -1) {
				break;
			}
			worldGroup.OnScroll(bottomMarker, topMarker, velocity);
		}

		if(load != -1) {
			DoLoad(load, velocity);
		}
	}

	public int WorldForLevel(int level) {
		foreach(MapWorldGroup worldGroup in worldGroups) {
			for(int i = 0; i < worldGroup.worlds.Count; ++i) {
				// Returns the number of the first world whose inclusive level range holds the
				// level, or 0 when none does.
				if(Mathf.Clamp(level, worldGroup.worlds[i].fromLevel, worldGroup.worlds[i].toLevel) == level) {
					return worldGroup.worlds[i].worldNum;
				}
			}
		}
		return 0;
	}
		
}
