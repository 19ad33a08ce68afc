/*
 * Draws a scrollable, drag-to-scroll list as an immediate-mode GUI window. Each row is a Hashtable
 * labelled by its value field, and tapping a row toggles its key string in or out of selected.
 * LoadArrayList supplies the rows and field names. A coroutine polls the search field every 0.2
 * seconds and narrows the shown rows by case-insensitive substring. Update runs an
 * Idle/Drag/Release state machine that moves scrollPosition and lets it coast afterwards, and
 * OnGUI draws only the rows in view. Both stay inactive while Loading.isShowing, and Update also
 * waits until the first window draw sets ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CheckListSelector : MonoBehaviour {
	private const float inertiaDuration = 0.5f;
	
	public GUISkin optionsSkin;
	public GUIStyle rowSelectedStyle;
	public GUIStyle rowUnselectedStyle;
	/// <summary>
	/// Holds the key field of each chosen row as a string; DoWindow stops adding once MAX_SELECTED
	/// entries exist.
	/// </summary>
	public List<string> selected;
	
	[HideInInspector]
	public float easeScroll = 2.0f;
	float scrollVelocity;
	public Vector2 scrollPosition;
	public Vector2 rowSize;
	public Vector2 windowMargin;
	public Vector2 listMargin;
	public RectTransform areaTrans;
	public RectTransform searchAreaTrans;
	[HideInInspector]
	public InputField searchField;

	public UnityEngine.UI.InputField searchInput;
	int scrollSpeedBufferSize = 5;
	/// <summary>
	/// Keeps at most scrollSpeedBufferSize recent drag speeds in pixels per second, averaged on
	/// release to set the coasting velocity.
	/// </summary>
	Queue<float> scrollspeedBuffer;
	enum State {
		Idle,
		Start,
		Drag,
		Release
	}
	
	void Awake() {
		// Forces the list viewport to start at the window top and use its full height.
		listMargin.y = 0;

        optionsSkin = LevelData.instance.friendSelectSkin;
        rowSelectedStyle = LevelData.instance.rowSelectedStyle;
        rowUnselectedStyle = LevelData.instance.rowUnselectedStyle;
		
        // The area property needs this camera to map areaTrans into screen space, so a GameObject
        // named UICamera must exist at Awake.
        cam = GameObject.Find("UICamera").GetComponent<Camera>();
	}
	
	public Texture selectedButtonImage {
		get
		{
            return LevelData.instance.friendSelectSelectedButtonImage;
		}
	}
	
	public Texture unselectedButtonImage {
		get
		{
            return LevelData.instance.friendSelectUnselectedButtonImage;
		}
	}
	/// <summary>
	/// originalData is the full loaded list; data is what DoWindow draws and may be the same
	/// reference or a filtered copy.
	/// </summary>
	ArrayList originalData;
	ArrayList data;
	List<int> listed;
	State state = State.Idle;
	float lastMoveTime;
	float firstScrollPosition;
	float lastY;
	
	void Start() {
		
		selected = new List<string>();
		scrollspeedBuffer = new Queue<float>();
		
		groupSelection = false;
	}

	/// <summary>
	/// The search polling stops while the list's popup is hidden and starts again when it shows.
	/// </summary>
	void OnEnable() {
		StartCoroutine(DoSearch());
	}
	
	Camera cam;
	string  key, value;
	Texture iosTexture;
	Texture androidTexture;
	void Update() {
        if (Loading.isShowing) { return; }

		if (!ready) return;
		
		int selectionRow = -1;
		// Buffered speeds are discarded once 0.3 seconds pass without a drag frame refreshing
		// lastMoveTime.
		if (Time.time - lastMoveTime > 0.3f) {
			scrollspeedBuffer = new Queue<float>();
		}
		switch (state) {
		case State.Idle:
			// A press records the start height for the click-cancel threshold and zeroes velocity,
			// so any coasting stops at once.
			if (Input.GetMouseButton(0)) {
				cancelClick = false;
				firstScrollPosition = Input.mousePosition.y;
				scrollspeedBuffer = new Queue<float>();
				selectionRow = TouchToRowIndex(Input.mousePosition);
				scrollVelocity = 0;
				lastMoveTime = Time.time;
				lastY = Input.mousePosition.y;
				state = State.Drag;
				Debug.Log("Start Drag");
			} else {
				if (scrollVelocity != 0) {
					scrollVelocity = Mathf.Lerp(scrollVelocity, 0, Time.deltaTime * easeScroll);
					scrollPosition.y += scrollVelocity * Time.deltaTime;
				}
			}
			break;
		case State.Drag:
			if (!Input.GetMouseButton(0)) {
				state = State.Release;
			} else {
				// Screen y grows upward, so moving the finger up raises scrollPosition.y and the
				// content follows the finger.
				float speed = Input.mousePosition.y - lastY;
				lastY = Input.mousePosition.y;
				selectionRow = -1;
				scrollPosition.y += speed;
				if (scrollspeedBuffer.Count >= scrollSpeedBufferSize) {
					scrollspeedBuffer.Dequeue();
				}
				// Turns the frame's pixel delta into pixels per second, for example 6 px over
				// 0.0167 s is about 360 px/s.
				scrollspeedBuffer.Enqueue(speed / (Time.time - lastMoveTime));
				if (!cancelClick) {
					// Past a fifteenth of screen height (128 px on a 1920 px screen) the gesture
					// counts as a scroll, and DoWindow ignores button presses until the next
					// press.
					if (Mathf.Abs(Input.mousePosition.y - firstScrollPosition) > Screen.height / 15f) {
						if (ServerData.debugLog) {
							Debug.LogWarning("Cancel Click");
						}
						cancelClick = true;
					}
				}
				lastMoveTime = Time.time;
			}
			break;
		case State.Release:
			if (selectionRow > -1) {
			} else {
				// Averages the buffered speeds, so 300, 360 and 420 px/s start coasting at 360
				// px/s.
				if (scrollspeedBuffer.Count > 0) {
					float scrollspeed = 0;
					foreach (float f in scrollspeedBuffer) {
						scrollspeed += f;
					}
					scrollspeed /= scrollspeedBuffer.Count;
					scrollVelocity = scrollspeed;
				}
			}
			state = State.Idle;
			break;
		}
	}
	
	/// <summary>
	/// Recomputed on every access from areaTrans through cam; with no areaTrans it yields an empty
	/// rect.
	/// </summary>
	Rect area {
		get {

            if (areaTrans == null) {
                Debug.Log("Null Area Trans");
                return new Rect();
            }

            Rect r = UVUtil.UIRectToScreenRect(areaTrans, cam);
            
            return r; 
		}
	}
	
	Rect searchArea {
		get {
			return searchAreaTrans.rect;
		}
	}
	
	void OnGUI() {

        if (Loading.isShowing) { return; }


		GUI.skin = optionsSkin;
		// The row styles are re-read from LevelData every GUI pass, and DoWindow then resizes
		// their fonts.
		rowSelectedStyle = LevelData.instance.rowSelectedStyle;
		rowUnselectedStyle = LevelData.instance.rowUnselectedStyle;
		
		GUI.Window(0, area, DoWindow, "");
	}


	void DoWindow(int windowID) {
		if (data == null) return;

		GUIStyle thumbV = optionsSkin.verticalScrollbarThumb;

		// Scrollbar width is a twentieth of the area width and thumb height is 2.5 times that, so
		// a 600 px wide area gives a 30 by 75 thumb.
		float thumbWidth = area.width / 20;
		optionsSkin.verticalScrollbar.fixedWidth = thumbWidth;
		thumbV.fixedWidth = thumbWidth;
		optionsSkin.verticalScrollbarThumb.fixedHeight = optionsSkin.verticalScrollbarThumb.fixedWidth * 2.5f;

		// Rows span the width minus scrollbar and 5 px and take 20% of the height, so five fit,
		// with font at 30% of row height; a 500 px tall area gives 100 px rows and size 30 text.
		rowSize = new Vector2(area.width - optionsSkin.verticalScrollbar.fixedWidth - 5, area.height * 0.2f);
		GUIStyle labelStyle = optionsSkin.label;
		int fontSize = (int)Mathf.Round(rowSize.y * 0.3f);
		optionsSkin.button.fontSize = fontSize;
		rowSelectedStyle.fontSize = fontSize;
		rowUnselectedStyle.fontSize = fontSize;
		labelStyle.fontSize = fontSize;
		
		Vector2 viewSize = new Vector2(area.width, area.height);
		Rect viewArea = new Rect(
			listMargin.x, listMargin.y, 
			viewSize.x, viewSize.y - listMargin.y * 2);
		Rect listBounds = new Rect(
			0, 0, 
			rowSize.x, data.Count * rowSize.y);
		scrollPosition = GUI.BeginScrollView(viewArea, scrollPosition, listBounds, 
		                                     false, false);
		Rect listRow = new Rect(
			0, 0, rowSize.x, rowSize.y);
		if (data != null) {
			for (int i = 0; i < data.Count; ++i) {
				
				// Only rows overlapping the visible range are drawn, but listRow.y still advances
				// for every row to keep positions right.
				if (listRow.yMax >= scrollPosition.y 
					&& listRow.yMin <= (scrollPosition.y + viewArea.height)) {
					
					bool val = false;
					string name = (string) ((Hashtable) data[i])[value];
					// The display text is reordered from logical to visual order so right-to-left
					// names render correctly.
					name = NBidi.NBidi.LogicalToVisual(name);
					
					if (selected.Contains(((Hashtable) data[i])[key].ToString())) {
						GUIContent label = new GUIContent(name, selectedButtonImage);
						val = GUI.Button(listRow, label, rowSelectedStyle);
						if (val) {
							if (!groupSelection) {
								if (!cancelClick) {
									selected.Remove(((Hashtable) data[i])[key].ToString());
								}
							} else {
								if (!cancelClick) {
									selected.Remove(((Hashtable) data[i])[key].ToString());
								}
							}
						}
					
					} else {
						GUIContent label = new GUIContent(name, unselectedButtonImage);
						val = GUI.Button(listRow, label, rowUnselectedStyle);
						if (val && selected.Count < MAX_SELECTED && !cancelClick) {
							selected.Add(((Hashtable) data[i])[key].ToString());
						}
							
					}
				}
				
				listRow.y += rowSize.y;
			}
		}
		
		GUI.EndScrollView();
		ready = true;
	}
	
	
	/// <summary>
	/// Flips mouse y to top-down GUI y, adds scroll, removes margins and divides by row height;
	/// screen 1000, touch y 700, scroll 150, margins 50, row 100 gives index 4, capped at
	/// data.Count.
	/// </summary>
	int TouchToRowIndex(Vector2 touchPos) {
		float pos = Screen.height - touchPos.y; 
		
		pos += scrollPosition.y;
		
		pos -= windowMargin.y;
		pos -= listMargin.y;
		
		int index = (int)(pos / rowSize.y);
		index = Mathf.Min(index, data.Count);
		return index;
	}
	
	
	bool ready;
	string lastSearch;
	
	/// <summary>
	/// Both lists take the caller's reference, then ClearSelected empties the selection and
	/// restores the full view.
	/// </summary>
	public void LoadArrayList(ArrayList data, string key, string value) {
		originalData = data;
		this.data = data;
		this.key = key;
		this.value = value;
		
		ClearSelected();
	}
	
	public void SetSearchArea(RectTransform searchArea) {
		this.searchAreaTrans = searchArea;
	}

    public void SetArea(RectTransform transArea)
    {
        this.areaTrans = transArea;
    }
	
	static readonly int MAX_SELECTED = 5000;
	string searchTxt = string.Empty;
	
	IEnumerator DoSearch() {
		while (true) {
			if (searchField != null) {
				DoSearchField();
			}
			string txt = searchTxt;

            // The literal text Search counts as an empty query.
            if (txt == "Search")
            {
                txt = "";
            }

			// Filtering runs only when the text differs from the last processed query.
			if (txt != lastSearch) {
				if (txt == string.Empty) {
					
					// An empty query restores the full list, except while a group selection is
					// shown.
					if (!groupSelection && data != null && data.Count != originalData.Count) {
						data = originalData;
					}
				} else {
					ArrayList filtered = new ArrayList();
					if (originalData != null) {
						for (int iRow = 0; iRow < originalData.Count; iRow++) {
							string value = (string) ((Hashtable) originalData[iRow])[this.value];
							
							if (value.ToUpper().Contains(txt.ToUpper())) {
								filtered.Add(originalData[iRow]);
							}
							
							data = filtered;
						}
					}
				}
				lastSearch = txt;
				// Any change of query text ends group mode.
				groupSelection = false;
			}
			
			yield return new WaitForSeconds(0.2f);
		}
	}

	void DoSearchField() {
		searchTxt = searchField.text;
	}
	
	public void ClearSelected() {
		Debug.Log("Clear");
		// A new list is created, so a list obtained earlier from selected keeps its old contents.
		selected = new List<string>();
		groupSelection = false;

		data = originalData;
	}

	public void SelectGroup(List<string> fbids) {
		// The caller's list itself becomes the selection, so later row toggles change it.
		selected = fbids;
		groupSelection = true;
		searchTxt = string.Empty;

		ArrayList newData = new ArrayList();

		if (originalData != null) {
			for (int i=0; i< originalData.Count; i++) {
				string fbid = (originalData[i] as Hashtable)[key].ToString();
				
				if (fbids.Contains(fbid)) {
					newData.Add(originalData[i]);
				}
			}
		}
		
		this.data = newData;
	}

	public bool groupSelection;

	bool cancelClick;

	public void ClearSearch() {
		// When searchField is set, the next poll overwrites this with the field's text.
		searchTxt = string.Empty;
	}
}
