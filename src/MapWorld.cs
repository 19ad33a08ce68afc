/*
 * Handles one streamed section of the map: its artwork prefab is loaded from Resources while the
 * section is live and destroyed when it is hidden. Show marks it live and, after a short wait
 * under a shared loading panel, runs Setup, which instantiates the prefab, sorts its images by
 * height and wires the level buttons. Level-indexed lookups use the WorldInfo range fromLevel to
 * toLevel, and the Top and Bottom markers give the y band the visibility tests compare.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class MapWorld : MonoBehaviour {

	public Action<int> onLevelClick;

	public bool live;
	public List<GameObject> elements;
	public float[] yPositions;

	List<MapButton> levelButtons;

	public Transform top, bottom;

	GameObject buttonsGO;

	GameObject worldGO;
	GameObject worldPrefab;

	Transform sliderContentTransform;
	Texture worldTexture;

	Vector3 localButtonsPosition;

	ObjectMapper mapper;

	bool ready = false;

	public static bool loading = false;
	/// <summary>
	/// Counts SetToActive calls still waiting; the loading panel hides only when it drops back to
	/// 0.
	/// </summary>
	static int loadingCount = 0;

	WorldInfo info;

	public int worldNum;

	public int fromLevel {
		get {
			return info.fromLevel;
		}
	}
	public int toLevel {
		get {
			return info.toLevel;
		}
	}

	string prefabPath {
		get {
			return "Prefabs/Map/" + gameObject.name;
		}
	}


	/// <summary>
	/// The Top and Bottom markers are renamed with this world's name and moved up to the parent,
	/// beside the other worlds' markers; a world without them fails here.
	/// </summary>
	void Awake() {
		foreach(Transform child in transform) {
			if(child.name == "Top") {
				top = child;
				child.name = child.name + "_" + gameObject.name;
			} else if(child.name == "Bottom") {
				bottom = child;
				child.name = child.name + "_" + gameObject.name;
			}
		}
		top.parent = top.parent.parent;
		bottom.parent = bottom.parent.parent;

		// yPositions are measured in this great-grandparent's local space.
		sliderContentTransform = transform.parent.parent.parent;

		info = GetComponent<WorldInfo>();

		// The two characters after World_ give the number, e.g. World_07 gives 7.
		worldNum = int.Parse(gameObject.name.Substring("World_".Length, 2));
	}

	void SetLOD() {
	}
	
	public bool Load() {
		worldPrefab = (GameObject)Resources.Load(prefabPath);
		worldGO = GameObject.Instantiate(worldPrefab);
		if(worldGO == null) {
			return false;
		}
		worldGO.transform.SetParent(transform, false);
		worldGO.transform.localPosition = Vector3.zero;
		worldGO.transform.localScale = Vector3.one;

		SetLOD();

		return true;
	}

	public IEnumerator Setup() {
		// A world hidden while its Show waited loads nothing.
		if(ready || !live) {
			yield break;
		}
		if(worldPrefab == null) {
			Load();
		}

		// Duplicates are kept so every image is collected; all but Gradient are sorted by rising
		// y, and yPositions holds their heights at matching indices for FindClosestIndex.
		mapper = new ObjectMapper();
		mapper.keepDuplicates = true;
		mapper.MapAll(worldGO);

		levelButtons = new List<MapButton>();

		elements = new List<GameObject>();
		foreach(Image image in mapper.images.Values) {
			if(image.name == "Gradient") {
				continue;
			}
			elements.Add(image.gameObject);
		}

		elements.Sort(delegate(GameObject x, GameObject y) {
			return x.transform.position.y.CompareTo(y.transform.position.y);
		});

		yPositions = new float[elements.Count];
		for(int i = 0; i < elements.Count; ++i) {
			this.yPositions[i] = sliderContentTransform.InverseTransformPoint(elements[i].transform.position).y;
		}
		SetupButtons();
		ready = true;
	}

	public IEnumerator SetToActive() {
		if(worldGO == null || !worldGO.activeSelf) {
			loading = true;
			loadingCount ++;
			PanelMapLoading.instance.Show();
			yield return new WaitForSeconds(0.3f);
			// A hidden world has ready false and no prefab, so it reloads through Setup; a ready
			// one is reactivated in place.
			if(!ready) {
				yield return StartCoroutine(Setup());
			} else {
				worldGO.SetActive(true);
				worldGO.transform.SetParent(transform, false);
				worldGO.transform.localPosition = Vector3.zero;
				worldGO.transform.localScale = Vector3.one;
			}
			loadingCount --;
			if(loadingCount == 0) {
				PanelMapLoading.instance.Hide();
				loading = false;
			}
		}
		
	}

	void SetupButtons() {
		buttonsGO = mapper.gameObjects["Buttons_Levels"];
		foreach(Transform child in buttonsGO.transform) {
			// The first 17 characters (the 14 of the prefix plus three) are removed and the rest
			// is parsed as the level.
			int level = int.Parse(child.gameObject.name.Remove(0, "Buttons_Levels".Length + 3));
			MapButton button = child.gameObject.AddComponent<MapButton>();
			levelButtons.Add(button);
			button.onClick += OnButtonClick;
			button.level = level;
		}
	}

	public void OnButtonClick(int level) {
		if(onLevelClick != null) {
			onLevelClick(level);
		}
	}

	 public bool InRange(int level) {
		// The range is inclusive: with 21 to 40, level 40 is in range and 41 is not.
		return Mathf.Clamp(level, fromLevel, toLevel) == level;
	}

    public void DoSetupBeforeAnimation(LevelSelect.UnlockAnimation unlockAnimation) {
		// Either button may belong to another world, in which case GetButton returns null and it
		// is skipped.
		if(!unlockAnimation.win)
			return;
		MapButton button = GetButton(unlockAnimation.completedLevel);
		if(button != null) {
			button.DoSetupBeforeAnimation(unlockAnimation);
		}
		button = GetButton(unlockAnimation.toLevel);
		if(button != null) {
			button.DoSetupBeforeAnimation(unlockAnimation);
		}
	}

	public IEnumerator DoCompleteLevel(LevelSelect.UnlockAnimation unlockAnimation) {
		yield return StartCoroutine(GetButton(unlockAnimation.completedLevel).DoComplete());
	}

	public MapButton GetButton(int level) {
		if(levelButtons != null) {
			foreach(MapButton button in levelButtons) {
				if(button.level == level) {
					return button;
				}
			}
		}
		return null;
	}

	int numberOfLevels {
	    get {
			return toLevel - fromLevel + 1;
		}
	}

    public Vector3 GetButtonPosition(int level) {
	    // Index is the offset from fromLevel, e.g. level 25 in a world from 21 reads slot 4;
	    // callers check InRange first.
	    Vector3 result = info.buttonPositions[level - fromLevel];
		return result;
	}

    public Vector3 GetAvatarPosition(int level) {
	    Vector3 result = info.avatarPositions[level - fromLevel];
		return result;
	}

	public IEnumerator UpdateButtons() {
		if(levelButtons == null) {
			yield break;
		}
		foreach(MapButton btn in levelButtons) {
			// The loop stops at the first null entry, leaving later buttons unchanged.
			if(btn == null) 
				break;
			btn.UpdateState();
		}
	}
	
	public bool IsVisible(Transform bottom, Transform top) {
		if(this.top.position.y + 5 < bottom.position.y) {
			return false;
		}
		if(this.bottom.position.y - 5 > top.position.y) {
			return false;
		}
		return true;
	}

	public float VisibleDistance(Transform bottom, Transform top) {
		// Returns the gap beyond a 3-unit margin, e.g. world top at 10 and view bottom at 20 gives
		// 7; 0 means in or near view.
		if(this.top.position.y + 3 < bottom.position.y) {
			return bottom.position.y - (this.top.position.y + 3);
		}
		if(this.bottom.position.y - 3 > top.position.y) {
			return this.bottom.position.y - 3 - top.position.y;
		}
		return 0;
	}

	public void Show() {
		// live is set before the coroutine so Setup's check passes; Hide clears it to stop a
		// pending load.
		live = true;
		StartCoroutine(DoShow());
	}

	IEnumerator DoShow() {
		yield return StartCoroutine(SetToActive());
		StartCoroutine(UpdateButtons());
	}

	public void Hide() {
		if(!live) {
			return;
		}
		live = false;
		ready = false;
		worldPrefab = null;
		// Clearing ready and worldPrefab forces the next Show to reload the prefab.
		Destroy(worldGO);
	}

	public void OnScroll(Transform bottomMarker, Transform topMarker) {
	}

	public void OnStopScroll(Transform bottomMarker, Transform topMarker) {
	}
	
	public int FindClosestIndex(float y) {
		int start = 0;
		int end = elements.Count - 1;
		int midd = elements.Count/2;

		float endValue = yPositions[end];

		if(y > endValue) {
			return elements.Count;
		}

		float startValue = yPositions[start];
		if(y < startValue) {
			return -1;
		}

		// Needs at least one element. Example: heights 0,10,20,30,40 and y 25 give midd 2, then
		// start 3 and midd 3, so 3 is returned.
		while(end != midd && start != midd) {
			float midValue = yPositions[midd];
			if(midValue > y) {
				end = midd -1;
			} else {
				start = midd + 1;
			}
			midd = start + (end - start)/2;
		}
		return midd;
	}



}
