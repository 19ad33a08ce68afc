/*
 * A Unity component for one level button on the map. It shows the level number, picks a past,
 * current or future sprite from level persistence, shows up to three stars, and spawns rings on
 * the current level. UpdateState recomputes stars and state from persistence.
 * DoSetupBeforeAnimation, DoComplete and ChangeState run around an unlock animation described by
 * LevelSelect.unlockAnimation: the completed level hides its stars and later reveals them, and the
 * next level stays Future until it bounces into its new state. Press, bounce and star effects run
 * as coroutines that all write the button's localScale.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class MapButton : MonoBehaviour {
	public Vector3 position;
	public Vector3 worldPosition;
	public Action<int> onClick;
	public int level;
	public ButtonState buttonState;
	public int stars;
	public Action onShow;
	public Action onHide;

	private ObjectMapper mapper;
	public Button button;
	private Image buttonImage;
	/// <summary>
	/// Each press increments this counter. A DoDown coroutine keeps the value it produced and stops
	/// as soon as a newer press has changed it, so overlapping presses never fight over the scale.
	/// </summary>
	private int serial = 0;
	private GameObject starsAnimationGO;
	private GameObject activeLevelGO;

	public bool isActive = true;

	/// <summary>
	/// Write-only; it sets the label mapped as Number_Level.
	/// </summary>
	private string text { set { mapper.texts["Number_Level"].text = value; }}

	public enum ButtonState {
		Past,
		Current,
		Future
	}
	
	void Awake() {
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);
		
		button = gameObject.GetComponent<Button>();
		button.onClick.AddListener(OnClick);

		// The PointerDown trigger starts the press animation as soon as the pointer goes down,
		// while the Button's onClick runs OnClick only after a completed click.
		var trigger = gameObject.AddComponent<EventTrigger>( ) as EventTrigger;
		var entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerDown;
		entry.callback.AddListener((eventData) => {
			StartCoroutine(DoDown());
		});
		trigger.triggers.Add(entry);

		// Both positions are captured once at startup and are not refreshed if the button moves
		// later.
		position = transform.localPosition;
		worldPosition = transform.position;

		// Every Animator the mapper collected is destroyed before any state is applied.
		foreach (var animator in mapper.animators.Values) {
			Destroy(animator);
		}

		buttonImage = gameObject.GetComponent<Image>();
	}

	private IEnumerator DoDown() {
		SetupStars();

		// Worked example: at 0.075 s of the 0.15 s shrink the scale is lerp(1.0, 0.8, 0.5) = 0.9,
		// and a second press made at that moment ends this coroutine on its next check.
		int ser = ++serial;

		float startTime = Time.time;
		float duration = 0.15f;

		while (Time.time - startTime < duration) {
			transform.localScale = Vector3.one * Mathf.Lerp(1.0f, 0.8f, (Time.time - startTime)/duration);
			yield return true;
			if (ser != serial) yield break;
		}
		// The button stays shrunk while mouse button 0 is held. If a newer press arrives
		// meanwhile, the check below exits without restoring the scale and leaves that press in
		// charge.
		while (Input.GetMouseButton(0)) {
			yield return true;
		}
		if (ser != serial) { 
			yield break;
		}
		startTime = Time.time;
		while (Time.time - startTime < duration) {
			transform.localScale = Vector3.one * Mathf.Lerp(0.8f, 1.0f, (Time.time - startTime)/duration);
			yield return true;
			if (ser != serial) { 
				yield break;
			}
		}
	}

	/// <summary>
	/// Level must be assigned before the first frame, because the label is set only here.
	/// </summary>
	void Start() {
		text = level.ToString();
	}

	private void SetState(ButtonState buttonState) {
		switch (buttonState) {
		case ButtonState.Future:
			buttonImage.sprite = GUIData.instance.mapButtonFuture;
			break;
		case ButtonState.Current:
			buttonImage.sprite = GUIData.instance.mapButtonCurrent;
			break;
		case ButtonState.Past:
			buttonImage.sprite = GUIData.instance.mapButtonPast;
			break;
		}
	}

	private void OnClick() {
		Debug.Log("map button " + level);
		AudioManager.instance.Play(SoundEvent.MapButtonClick);
		if (onClick != null) {
			onClick(level);
		}
	}

	private void SetupStars() {
		// SetParent keeps world position by default, so the stars stay where they are but no
		// longer scale with the pressed button.
		mapper.gameObjects["Stars"].transform.SetParent(transform.parent);
	}

	/// <summary>
	/// Toggles Star1Container to Star3Container. With num 2, the first two are shown and the third
	/// is hidden; 0 hides all three, and any value above 3 shows all three.
	/// </summary>
	private void ShowStars(int num) {
		for (int i = 1; i < 4; i++) {
			if (i <= num) {
				if (mapper.gameObjects["Star" + i + "Container"].activeSelf == false) {
					mapper.gameObjects["Star" + i + "Container"].SetActive(true);
				}
			} else {
				if (mapper.gameObjects["Star" + i + "Container"].activeSelf == true) {
					mapper.gameObjects["Star" + i + "Container"].SetActive(false);
				}
			}
		}
	}

	private void KillAnimationRings() {
		if (activeLevelGO != null) {
			Destroy(activeLevelGO);
		}
	}

	/// <summary>
	/// Before the unlock animation, the completed level gets Current when fromStars is 0, otherwise
	/// Past, and its stars are hidden so AnimateStars can reveal them. The level being unlocked is
	/// forced to Future until ChangeState runs.
	/// </summary>
	public void DoSetupBeforeAnimation(LevelSelect.UnlockAnimation unlockAnimation) {
		KillAnimationRings();

		if (unlockAnimation.completedLevel == level) {
			if (unlockAnimation.unlockedLevel) {
				if (unlockAnimation.fromStars == 0) {
					SetState(ButtonState.Current);
				} else {
					SetState(ButtonState.Past);
				}
			}
			ShowStars(0);
		} else if (unlockAnimation.toLevel == level && unlockAnimation.unlockedLevel) {
			SetState(ButtonState.Future);
		}
	}

	/// <summary>
	/// Timeline: wait 0.5 s, then set the Animator's Stars value and play a sound. After another
	/// 0.5 s the static stars are shown. EndStars destroys the effect 0.5 s later without being
	/// awaited, so a caller resumes after about 1 s.
	/// </summary>
	private IEnumerator AnimateStars(int stars) {
		starsAnimationGO = GameObject.Instantiate(GUIData.instance.mapStarsAnimationPrefab) as GameObject;
		
		Animator anim = starsAnimationGO.GetComponent<Animator>();
		
		starsAnimationGO.transform.SetParent(mapper.gameObjects["Stars"].transform, false);
		starsAnimationGO.transform.position = mapper.gameObjects["Stars"].transform.position;
		
		yield return new WaitForSeconds(0.5f);
		anim.SetInteger("Stars", stars);
		// A value of 1 or 2 picks its own sound; any other value, including 0, plays MapStar3.
		if (stars == 1) {
			AudioManager.instance.Play(SoundEvent.MapStar1);
		} else if (stars == 2) {
			AudioManager.instance.Play(SoundEvent.MapStar2);
		} else {
			AudioManager.instance.Play(SoundEvent.MapStar3);
		}
		yield return new WaitForSeconds(0.5f);
		ShowStars(stars);
		StartCoroutine(EndStars());
	}
	
	private IEnumerator EndStars() {
		yield return new WaitForSeconds(0.5f);
	  GameObject.Destroy(starsAnimationGO);
	}

	/// <summary>
	/// Example: with levels 1 to 5 unlocked, level 6 is Future, level 5 is Current because 6 is
	/// locked, and level 4 is Past.
	/// </summary>
	private ButtonState GetState() {
		bool isLocked = LevelPersistence.GetInstance().IsLocked(level);
		// An unlocked level is still shown as Future when it is the target of a winning unlock
		// animation and the last unlocked level, so it looks locked until the animation reveals
		// it.
		if (!isLocked && LevelSelect.unlockAnimation != null && LevelSelect.unlockAnimation.win && LevelSelect.unlockAnimation.toLevel == level && LevelPersistence.GetInstance().lastUnlockedLevel == level) {
			Debug.Log("This Future");
			isLocked = true;
		}
		if (isLocked) {
			return ButtonState.Future;
		}
		bool nextIsLocked = LevelPersistence.GetInstance().IsLocked(level + 1);
		if (nextIsLocked) {
			return ButtonState.Current;
		} else {
			return ButtonState.Past;
		}
	}

	/// <summary>
	/// Stars and state are always refreshed, but visuals change only when isActive. The completed
	/// level keeps its stars hidden while an unlock animation refers to it.
	/// </summary>
	public void UpdateState() {
		stars = LevelPersistence.GetInstance().GetStars(level);
		buttonState = GetState();

		if (isActive) {
			SetState(buttonState);
			if (LevelSelect.unlockAnimation != null && LevelSelect.unlockAnimation.completedLevel == level) {
				ShowStars(0);
			} else {
				ShowStars(stars);
			}
			// The null check stops repeated calls from stacking ring objects.
			if (buttonState == ButtonState.Current && activeLevelGO == null) {
				CreateAnimationRings();
			}
		}
	}

	public IEnumerator DoComplete() {
		if (activeLevelGO != null) {
			Destroy(activeLevelGO);
		}
		// The object is activated first because Unity cannot start coroutines on an inactive
		// GameObject.
		gameObject.SetActive(true);
		stars = LevelPersistence.GetInstance().GetStars(level);

		yield return StartCoroutine(AnimateStars(stars));
		UpdateState();
	}

	private void CreateAnimationRings() {
		// The spawn position is overridden below once the rings are parented with local
		// coordinates.
		activeLevelGO = Instantiate(GUIData.instance.newLevelExplodePrefab, transform.position - Vector3.forward * 3, Quaternion.identity) as GameObject;
		activeLevelGO.transform.SetParent(transform, false);
		activeLevelGO.transform.localPosition = new Vector3(0, 2, 0);
		activeLevelGO.transform.localScale = new Vector3(1, 0.8f, 1);
	}

	public IEnumerator ChangeState() {
		gameObject.SetActive(true);
		// Waits one frame after activation before spawning rings and bouncing.
		yield return true;

		CreateAnimationRings();
		StartCoroutine(DoBounce());
		AudioManager.instance.Play(SoundEvent.MapButtonChangeState);
		UpdateState();
	}

	private IEnumerator DoBounce() {
		float startBouneTime = Time.time;
		float duration = 0.35f;
		while (Time.time - startBouneTime < duration) {
			Vector3 scale = Vector3.one;
			// The curve is sampled at normalised time 0 to 1 and halved. A curve value of 0.4
			// gives an x and y scale of 1.2, while z stays at 1.
			float delta = GUIData.instance.mapButtonSquashCurve.Evaluate((Time.time - startBouneTime)/duration) * 0.5f;
			scale.y = 1 + delta;
			scale.x = 1 + delta;

			transform.localScale = scale;

			yield return true;
		}
	}

	public Vector3 GetAvatarPosition(bool isMe) {
		var pos = mapper.gameObjects["Map_Avatar"].transform.position;
		return pos;
	}

	public void OnPointerClick(PointerEventData eventData) {
		Debug.Log("On Pointer click ");
	}

}
