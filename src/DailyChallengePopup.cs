using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Daily challenge popup.
/// </summary>
public class DailyChallengePopup : Menu {
	
	/// <summary>
	/// The instance.
	/// </summary>
	private static DailyChallengePopup instance;

	/// <summary>
	/// The on back.
	/// </summary>
	public Action onBack;

	/// <summary>
	/// The letter renderers.
	/// </summary>
	private SpriteRenderer[] letterRenderers;

	/// <summary>
	/// The time text remaining.
	/// </summary>
	public Text timeTextRemaining;

	/// <summary>
	/// The time text for next.
	/// </summary>
	public Text timeTextForNext;

	/// <summary>
	/// The animator.
	/// </summary>
	public Animator anim;

	/// <summary>
	/// The Setup.
	/// </summary>
	private bool setup;
		
	
	/// <summary>
	/// Gets a value indicating whether this instance has instance.
	/// </summary>
	/// <value><c>true</c> if this instance has instance; otherwise, <c>false</c>.</value>
	public static bool hasInstance {
		get {
			return instance != null;
		}
	}

	/// <summary>
	/// Gets the sprite word manager.
	/// </summary>
	/// <value>The sprite word manager.</value>
	public DailyWordManager wordManager {
		get { 
			return DailyWordManager.GetInstance (); 
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="DailyChallengePopup"/> is active.
	/// </summary>
	/// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
	public bool active {
		get { 
			// The popup is in its active state only while today's word is still unfinished;
			// afterwards it shows the countdown to the next word.
			return !wordManager.IsWordCompleted ();
		}
	}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	public static DailyChallengePopup GetInstance() {
		
		if (instance == null) {
			instance = MakeInstance();
		}
		
		return instance;
		
	}
	
	/// <summary>
	/// Makes the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	private static DailyChallengePopup MakeInstance() {
		
		GameObject menuObject = GameObject.Find("Popup_DailyChallenge");
		if (menuObject == null) {
			// Unlike the other popups, a missing scene object is loaded from Resources instead of
			// failing at once.
			menuObject = (GameObject) Instantiate (Resources.Load ("Prefabs/GUI/Popup_DailyChallenge"));
		}
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return menuObject.AddComponent<DailyChallengePopup>();
		
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
		Setup ();

	}

	/// <summary>
	/// Setup this instance.
	/// </summary>
	private void Setup() {

		// When the daily word feature is off, the popup object is destroyed rather than set up.
		if (!DailyWordManager.IsActive ()) {
			Destroy (gameObject);
			return;
		}

		// Guard so the letter slots are built once even though both Start and Show call Setup.
		if (setup) return;
		setup = true;

		timeTextRemaining = mapper.texts ["Text_Time_Active"];
		timeTextForNext = mapper.texts ["Text_Time_Inactive"];

		anim = mapper.animators ["Container"];

		// Five letter slots, matched to children named "Letter_01" to "Letter_05"; a word longer
		// than five letters would index past this array in UpdateLetters.
		letterRenderers = new SpriteRenderer[5];

		// Setup Letters

		for (int i = 0; i < letterRenderers.Length; i++) {
			GameObject letterObject = Instantiate<GameObject> ((GameObject)Resources.Load ("Prefabs/Elements_Letter_Full"));
			letterObject.transform.parent = mapper.gameObjects ["Letter_0" + (i + 1).ToString ()].transform;
			letterObject.transform.localPosition = Vector3.zero;
			letterObject.transform.localScale = Vector3.one;
			letterRenderers [i] = letterObject.GetComponent<SpriteRenderer> ();
		}

	}

	/// <summary>
	/// Updates the time count.
	/// </summary>
	private void UpdateTimeCount() {
		
		if (active) {
			// Time remaining
			timeTextRemaining.text = "Time: " + wordManager.timeLeft.Hours.ToString ("00") + ":" + wordManager.timeLeft.Minutes.ToString ("00") + ":" + wordManager.timeLeft.Seconds.ToString ("00");
		} else {
			// Time for next word
			timeTextForNext.text = wordManager.timeForNextWord.Hours.ToString ("00") + ":" + wordManager.timeForNextWord.Minutes.ToString ("00") + ":" + wordManager.timeForNextWord.Seconds.ToString ("00");
		}

	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		
		if (isHidden) return;
		
		UpdateTimeCount();
		
	}

	/// <summary>
	/// Updates the letter sprites.
	/// </summary>
	private void UpdateLetters() {

		string word = wordManager.GetWord ();

		// Collected letters get the full sprite and missing ones the empty sprite for the same
		// character.
		for (int i = 0; i < word.Length; i++) {
			if (wordManager.IsLetterCollected (i)) {
				letterRenderers [i].sprite = SpritesLettersManager.GetInstance ().GetFull (word [i]);
			} else {
				letterRenderers [i].sprite = SpritesLettersManager.GetInstance ().GetEmpty (word [i]);
			}
		}

	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public override void Show() {

		// While the feature is inactive both Show and Hide do nothing, so callers need not check
		// it first.
		if (!DailyWordManager.IsActive ()) {
			return;
		}
		
		gameObject.SetActive (true);
		Setup ();
		isPopup = true;
		
		// Set before the time text and letters are filled so the matching panel is visible.
		anim.SetBool ("Active", active);
		
		UpdateTimeCount();
		if (active) UpdateLetters ();
		
		base.Show ();
		
	}
	
	/// <summary>
	/// Hide this instance.
	/// </summary>
	public override void Hide() {

		if (!DailyWordManager.IsActive ()) {
			return;
		}

		// Repeated Hide calls are ignored once hidden.
		if (isHidden) return;
		
		base.Hide ();
		
	}
	
}
