/*
 * Runs the in-game HUD. It waits until loading finishes and a game board exists, then maps the
 * panel's UI objects. After that it keeps the step counter, score stars, booster buttons, settings
 * button and rotation hints in step with game, popup and menu events. Show and Hide move the panel
 * between Menu.canvas and Menu.noCanvas and play its in or out animation clips. The swipe-hint
 * methods share the swipeSerial counter, so any newer show or hide call makes a pending auto-hide
 * coroutine stop at its next check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; a second HUD logs an error and leaves the first one as the instance.
	/// </summary>
	public static HUD instance;

    /// <summary>
    /// Animator parameter IDs are hashed once, so the Set/Get calls below avoid string lookups.
    /// </summary>
    private static readonly int hintHash       = Animator.StringToHash("Hint");
    private static readonly int normalHash     = Animator.StringToHash("Normal");
    private static readonly int directionHash  = Animator.StringToHash("Direction");
    private static readonly int fadeSwipe      = Animator.StringToHash("FadeOut");
    private static readonly int stepChangeHash = Animator.StringToHash("stepChange");
    private static readonly int boosterHash    = Animator.StringToHash("Boosters");
    private static readonly int inTutorialHash = Animator.StringToHash("InTutorial");

	public Camera uiCam;
	public BoosterButton[] boosterButtons;
	public System.Action<bool> onSettings;
	public ScoreStarsIndicator scoreStarsIndicator;
	public PieceCounter pieceCounter;
	public ObjectMapper mapper;
	/// <summary>
	/// Starts true so the first Show runs its full bring-in path; Show and Hide both return early
	/// depending on this flag.
	/// </summary>
	public bool isHidden = true;
	public Animator stepsAnimator;
	public SettingsButton settingsButton;
	public Animator hudAnimator;

	public Text stepsLabel
	{
		get
		{
			// Only valid after Start has built the mapper; before that mapper is null.
			return mapper.texts["Number_Steps"];
		}
	}

	private bool rotateButtons;
	private GameObject go;
	/// <summary>
	/// If this is already true when Start runs, the menu subscriptions and SettingsButton creation
	/// are skipped, so settingsButton must already be assigned for the Show call further down.
	/// </summary>
	public bool setup;
	private void Awake()
	{
		if (instance != null) { Debug.LogError("Singleton Violation HUD"); return; }
		instance = this;
	}

	/// <summary>
	/// Polls once per frame until loading is gone, the GUI is loaded and Game and its board exist,
	/// because the mapping and goal reads below depend on them.
	/// </summary>
	IEnumerator Start ()
	{
		while (Loading.isShowing) { yield return true; }
		while (!GUILoader.loaded) { yield return true; }
		while (Game.instance == null) { yield return true; }
		while (Game.instance.board == null) { yield return true; }

		if (Prefs.HasKey("paneldev")) { PanelDev.GetInstance().Show(); }
		go = GameObject.Find("Panel_GameHud");
		
		mapper = new ObjectMapper();
		mapper.BlockingMapAll(go);
		mapper.MapButtonsToScript(this);

		if (!setup)
		{
			if (MenuManager.instance != null)
			{
				MenuManager.instance.onHideMenu += OnHideMenu;
				MenuManager.instance.onShowMenu += OnShowMenu;
			}
			
			settingsButton = this.gameObject.AddComponent<SettingsButton>();
			settingsButton.Setup(mapper.gameObjects["Settings"]);
			settingsButton.onBack		+= SettingsBackClick;
			settingsButton.onSettings	+= SettingsClick;
		}

		hudAnimator				= mapper.animators["Container"];
		if (ServerData.instance != null)
		{
			// The toggles show the inverse of the server flags: isOn means rotation is not locked
			// and sound is not muted.
			mapper.toggleButtons ["Button_LockOrientation"].isOn = !ServerData.GetInstance().IsRotateLock ();
			mapper.toggleButtons ["Button_SFX"].isOn = !ServerData.GetInstance().IsMute ();
		}
		
		stepsAnimator			= mapper.animators["Steps"];
		
		if (scoreStarsIndicator == null) { scoreStarsIndicator = go.GetComponent<ScoreStarsIndicator>(); }
		if (scoreStarsIndicator == null) { scoreStarsIndicator = go.AddComponent<ScoreStarsIndicator>(); }
		
		settingsButton.Show();

		// A win/lose popup that is already up was shown before the popup events are subscribed, so
		// its effect is applied here by hand.
		if (WinLosePopup.isShowing)
		{
			OnShowPopup();
		}

		setup = true;
		
		yield return true;
		// Called directly for the current level because Game.onNewGame is only subscribed on the
		// next lines.
		OnNewGame(level);
		
		Game.instance.onStep += OnStep;
		Game.instance.onScore += OnScore;
		Game.instance.onNewGame += OnNewGame;
		Game.instance.onEndIterations += OnEndIterations;
	
		WinLosePopup.GetInstance().onShow += OnShowPopup;
		WinLosePopup.GetInstance().onHide += OnHidePopup;
		
		// Button i uses object "Button_Booster_0" + (i+1) and the enum value cast from i; for
		// example i = 1 gives "Button_Booster_02" and the second BoosterType.
		boosterButtons	= new BoosterButton[2];
		for (int i = 0; i < 2; ++i)
		{
			boosterButtons[i]				= mapper.gameObjects["Button_Booster_0" + (i+1).ToString()].AddComponent<BoosterButton>();
			boosterButtons[i].boosterType	= (Booster.BoosterType)i;
			boosterButtons[i].onOpenStore	+= OnOpenBoosterStore;
			boosterButtons[i].onUseBooster	+= OnUseBooster;
		}	

		if (uiCam == null) { uiCam = GameObject.Find("UICamera").GetComponent<Camera>(); }

		Show();
	}

	/// <summary>
	/// Without connectivity only the no-internet popup is shown. The onHide handler added here
	/// removes itself, so it fires once for each time the store is opened.
	/// </summary>
	public void OnOpenBoosterStore(Booster.BoosterType boosterType)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			PopupNoInternet.GetInstance().Show();
			return;
		}
		BuyBoosterPopup.GetInstance().onHide += OnHideBoosterStore;
		BuyBoosterPopup.GetInstance().Show(boosterType);
	}

	private void OnHideBoosterStore()
	{
		BuyBoosterPopup.GetInstance().onHide -= OnHideBoosterStore;
		
		foreach (BoosterButton button in boosterButtons)
		{
			button.UpdateCounter();
		}
	}
	
	public void OnUseBooster(BoosterButton button)
	{
		// The button's own callbacks are passed so Game can report a cancel or a successful
		// activation back to that button.
		Game.instance.ActivateBooster(button.boosterType, button.CancelUseBooster, button.OnActivateBooster);
	}
	
	/// <summary>
	/// Viewport coordinates run from (0,0) at the bottom-left to (1,1) at the top-right of uiCam.
	/// </summary>
	public Vector3 stepsViewPortPosition
	{
		get
		{
			return uiCam.WorldToViewportPoint(stepsLabel.transform.position);
		}
	}
	
	private void OnShowPopup()
	{
		settingsButton.Hide();
	}
	
	private void OnHidePopup()
	{
		settingsButton.Show();
	}
	
	/// <summary>
	/// The GameObject is activated on every call. The bring-in steps run only while hidden and with
	/// no popups open, and isHidden is cleared only after they finish.
	/// </summary>
	public virtual void Show()
	{
		if (this == null) { return; }
		if (gameObject == null) { return; }
		gameObject.SetActive(true);
		if (!isHidden) { return; }
		if (MenuManager.instance != null && MenuManager.instance.HasPopups()) { return; }
		go.transform.SetParent(Menu.canvas);
		
		if (mapper.panel != null)
		{
			mapper.panel.BringIn();
		}
		
		// Plays every clip whose name contains "_IN", case-insensitively.
		if (go.GetComponent<Animation>() != null)
		{
			foreach (AnimationState anime in go.GetComponent<Animation>())
			{
				if (anime.name.ToUpper().Contains("_IN"))
				{
					go.GetComponent<Animation>().Play(anime.name);
				}
			}
		}
		
		if (Prefs.HasKey("paneldev")) { PanelDev.GetInstance().Show(); }
		isHidden			= false;
	}

	/// <summary>
	/// Levels up to 6 give 0 boosters, 7 to 12 give 1, and higher levels give 2; for example, level
	/// 9 gives 1.
	/// </summary>
	private int numBoosters
	{
		get
		{
			int bCount = 2;

			if (level <= 6)		{ 	bCount = 0;	}
			else if (level <= 12)	{	bCount = 1;	}

			return bCount;
		}
	}
	
	/// <summary>
	/// Mirrors Show, and also hides the piece counter and closes the settings panel.
	/// </summary>
	public void Hide()
	{
		if (isHidden) { return; }
		go.transform.SetParent(Menu.noCanvas);
		
		if (mapper.panel != null)
		{
			mapper.panel.Dismiss();
		}
		
		if (go.GetComponent<Animation>() != null)
		{
			foreach (AnimationState anime in go.GetComponent<Animation>())
			{
				if (anime.name.ToUpper().Contains("_OUT"))
				{
					go.GetComponent<Animation>().Play(anime.name);
				}
			}
		}
		
		pieceCounter.Hide();
		settingsButton.Close();
		isHidden = true;
	}
	
	private Goal goal { get { return Game.instance.board.state.goal; } }
	private int level { get { return Game.instance.level; } }
	
	/// <summary>
	/// Resets the piece counter, booster count, star thresholds (goal.scores[1] to [3]), step label
	/// and score. Removing each handler before adding it keeps one subscription across repeated new
	/// games.
	/// </summary>
	private void OnNewGame(int level)
	{
		pieceCounter.Show(goal);
		hudAnimator.SetInteger(boosterHash, numBoosters);

		scoreStarsIndicator.SetScores(goal.scores[1], goal.scores[2], goal.scores[3]);
		OnStep(0);
		OnScore();

		tutorializer.onTutorialStart -= OnTutorialStart;
		tutorializer.onTutorialStart += OnTutorialStart;
		Game.instance.onWin -= OnWin;
		Game.instance.onWin += OnWin;

		if (tutorializer.tutorialActive) { OnTutorialStart(); }
	}

	/// <summary>
	/// Swaps the start subscription for the end one, so the bottom bar stays hidden until the
	/// tutorials end.
	/// </summary>
	private void OnTutorialStart()
	{
		tutorializer.onTutorialStart -= OnTutorialStart;
		tutorializer.onTutorialsEnded += OnTutorialEnd;
		HideBottom();
	}

	/// <summary>
	/// A booster count of 0 in the animator hides the booster area.
	/// </summary>
	private void HideBottom()
	{
		hudAnimator.SetInteger(boosterHash, 0);
		settingsButton.Hide();
	}

	private void ShowBottom()
	{
		settingsButton.Show();
		hudAnimator.SetInteger(boosterHash, numBoosters);
	}

	private void OnTutorialEnd()
	{
		tutorializer.onTutorialsEnded -= OnTutorialEnd;
		ShowBottom();
	}
	
	/// <summary>
	/// The step argument is ignored and goal.stepsLeft is read instead. The label must hold an
	/// integer for int.Parse, and the trigger fires only when the shown value differs.
	/// </summary>
	public void OnStep(int step)
	{
		int currentSteps = int.Parse(stepsLabel.text);
		
		if (currentSteps == goal.stepsLeft) { return; }
		
		stepsLabel.text = Mathf.Max(0, goal.stepsLeft).ToString();
		stepsAnimator.SetTrigger(stepChangeHash);
	}

	private int ser;
	/// <summary>
	/// Moves the label one step at a time toward stepsLeft, every 0.2 s with a sound; for example,
	/// 5 to 8 shows 6, 7, 8 over about 0.6 s. Starting another run bumps ser, which ends the older
	/// loop at its next check.
	/// </summary>
	public IEnumerator AnimateSteps()
	{
		int serial = ++ser;

		while (serial == ser)
		{
			int currentSteps = int.Parse(stepsLabel.text);
			if (currentSteps < goal.stepsLeft) { ++currentSteps; }
			else if (currentSteps > goal.stepsLeft) { --currentSteps; }
			else { yield break; }

			stepsLabel.text = currentSteps.ToString();
			stepsAnimator.SetTrigger(stepChangeHash);
			AudioManager.instance.Play(SoundEvent.ExtraSteps, 1);
			yield return new WaitForSeconds(0.2f);
			if (currentSteps == goal.stepsLeft) { yield break; }
		}
	}

	private void OnScore()
	{
		scoreStarsIndicator.SetScore(goal.score);
	}
	
	private void OnEndIterations()
	{
	}

	public void SettingsBackClick()
	{
		settingsButton.Hide();

		if (MetricsManager.GetInstance() != null)
		{
			LevelPersistence.GetInstance().SetFail(Game.instance.level);
		}
		Game.instance.Quit();
	}

	public void SettingsClick(bool val)
	{
		// An open settings panel dismisses any visible rotation hint.
		if (settingsOpen && swipeHintActive)
		{
			HideSwipeHint();
		}

		if (onSettings != null)
		{
			onSettings(val);
		}
	}
	
	/// <summary>
	/// Which animators are read depends on rotateButtons: the two button Hint bools, or a non-zero
	/// Swipe Direction.
	/// </summary>
	public bool swipeHintActive
	{
		get
		{
			if (rotateButtons)
			{
				return mapper.animators["Button_Rotate_CW"].GetBool(hintHash) || mapper.animators["Button_Rotate_CCW"].GetBool(hintHash);
			}
			else
			{
				return mapper.animators ["Swipe"].GetInteger (directionHash) != 0;
			}
		}
	}
	
	public void ShowSwipeHint(RotationType rotationType, bool inTutorial = false)
	{
		// Incremented before the settings check, so a pending auto-hide is cancelled even when no
		// hint is shown.
		++swipeSerial;
		if (settingsOpen) { return; }
		mapper.animators["Swipe"].ResetTrigger(fadeSwipe);

		if (rotateButtons)
		{
			switch (rotationType)
			{
			case RotationType.None:
				break;
			case RotationType.Clockwise:
				mapper.animators["Button_Rotate_CW"].SetBool(hintHash, true);
				break;
			case RotationType.CounterClockwise:
				mapper.animators["Button_Rotate_CCW"].SetBool(hintHash, true);
				break;
			}
		}
		else
		{
			mapper.animators["Swipe"].SetBool(inTutorialHash, inTutorial);
			switch (rotationType)
			{
			case RotationType.None				: mapper.animators["Swipe"].SetInteger (directionHash, 0);	break;
			// Direction 2 is clockwise, 1 counter-clockwise and 0 none; swipeHintActive treats any
			// non-zero value as visible.
			case RotationType.Clockwise			: mapper.animators["Swipe"].SetInteger (directionHash, 2);	break;
			case RotationType.CounterClockwise	: mapper.animators["Swipe"].SetInteger (directionHash, 1);	break;
			}
		}

		// Tutorial hints have no auto-hide and stay until HideSwipeHint is called.
		if (!inTutorial)
		{
			StartCoroutine(AutoHideSwipeHint(rotationType));
		}
	}

	/// <summary>
	/// Shows the hint for 1.5 s, fades it for 2 s, hides it, waits 6.5 s and shows it again, so a
	/// hint repeats about every 10 s until another show or hide changes swipeSerial.
	/// </summary>
	private IEnumerator AutoHideSwipeHint(RotationType rotationType)
	{
		mapper.animators["Swipe"].ResetTrigger(fadeSwipe);
		int ser = swipeSerial;

		yield return new WaitForSeconds(1.5f);
		if (ser != swipeSerial) { yield break; }

		mapper.animators["Swipe"].SetTrigger(fadeSwipe);
		yield return new WaitForSeconds(2f);
		if (ser != swipeSerial) { yield break; }
		
		HideSwipeHint();
		// HideSwipeHint has just incremented swipeSerial, so it is re-read here; otherwise the
		// wait below would always end the coroutine.
		ser = swipeSerial;

		yield return new WaitForSeconds(6.5f);
		if (ser != swipeSerial) { yield break; }

		ShowSwipeHint(rotationType, false);
	}

	private Tutorializer tutorializer { get { return Game.instance.tutorializer; } }

	/// <summary>
	/// During a tutorial only the approved direction passes, and it marks the position as reached.
	/// Rotation also needs steps left and Game accepting commands.
	/// </summary>
	public void Button_Rotate_CWClick()
	{
		if (tutorializer.tutorialActive)
		{
			if (!tutorializer.ApproveRotation(RotationType.Clockwise))
			{
				return;
			}
			tutorializer.ReachedPosition();
		}
		if (Game.instance.board.state.goal.stepsLeft > 0 && Game.instance.receiveCommands)
		{
			Game.instance.rotateControl.RotateClockwise();
		}
	}

	public void Button_Rotate_CCWClick()
	{
		if (tutorializer.tutorialActive)
		{
			if (!tutorializer.ApproveRotation(RotationType.CounterClockwise))
			{
				return;
			}
			tutorializer.ReachedPosition();

		}

		if (Game.instance.board.state.goal.stepsLeft > 0 && Game.instance.receiveCommands)
		{
			Game.instance.rotateControl.RotateCounterClockwise();
		}
	}
	
	public void HideSwipeHint()
	{
		// Incremented before the mapper check, so auto-hide coroutines are cancelled even before
		// the panel is mapped.
		++swipeSerial;
		if (mapper == null) { return; }

		if (!rotateButtons)
		{
			mapper.animators["Swipe"].SetInteger(directionHash, 0);
		}
		else
		{
			mapper.animators["Button_Rotate_CCW"].SetBool(hintHash, false);
			mapper.animators["Button_Rotate_CW"].SetBool(hintHash, false);
			mapper.animators["Button_Rotate_CCW"].SetTrigger(normalHash);
			mapper.animators["Button_Rotate_CW"].SetTrigger(normalHash);
		}
	}
	
	/// <summary>
	/// Unsubscribes from the step, score, new-game and popup events that Start added.
	/// </summary>
	private void OnDisable()
	{
		if (mapper != null) { mapper.RemoveButtonCallbacks(); }
		Game.instance.onStep -= OnStep;
		Game.instance.onScore -= OnScore;
		Game.instance.onNewGame -= OnNewGame;
		
		if (WinLosePopup.HasInstance())
		{
			WinLosePopup.GetInstance().onShow -= OnShowPopup;
			WinLosePopup.GetInstance().onHide -= OnHidePopup;
		}
	}

	/// <summary>
	/// Ignores itself and the daily challenge popup. During a game the HUD hides only when popups
	/// are open; outside a game it hides whenever it is shown.
	/// </summary>
	private void OnShowMenu(Menu menu)
	{
		if (menu == this) { return; }
		if (DailyChallengePopup.hasInstance && menu == DailyChallengePopup.GetInstance()) { return; }

		if (MenuManager.instance == null) return;
		if (Game.instance != null)
		{
			if (MenuManager.instance.HasPopups())
			{
				Hide();
			}
		}
		else if (!isHidden)
		{
			Hide();
		}
	}
	
	/// <summary>
	/// Brings the HUD back once a game is running and no popups remain; the quit banner does not
	/// trigger this.
	/// </summary>
	private void OnHideMenu(Menu menu)
	{
		if (menu == this) { return; }
		if (DailyChallengePopup.hasInstance && menu == DailyChallengePopup.GetInstance()) { return; }
		if (menu == BannerQuit.GetInstance()) { return; }

		if (MenuManager.instance == null) return;
		if (Game.instance != null && !MenuManager.instance.HasPopups())
		{
			Show();
		}
	}
	
	private void UseBooster(int i)
	{
		// i indexes the user's booster list, and the change is saved to the cloud straight away.
		List<Booster> boosters = UserManager.instance.me.boosters;
		UserManager.instance.me.UseBooster(boosters[i].boosterType);
		UserManager.instance.SaveUserDataAndScoresOnCloud();
	}
	
	public bool settingsOpen
	{
		get
		{
			// A missing button is reported as closed, with a warning.
			if (settingsButton == null)
			{
				Debug.LogWarning("Settings Button Error");
				return false;
			}
			return	settingsButton.IsOpen();
		}
	}
	
	public void CreateExtraStepsEffect(CellDescriptor descriptor)
	{
		scoreStarsIndicator.CreateExtraStepsEffect(descriptor);
	}

	public void OnWin()
	{
		HideBottom();
	}

	private int swipeSerial;
	public IEnumerator SetSwipePosition(float y, float scale)
	{
		// Waits for Start to create the mapper, then sets only the local y and a uniform scale.
		while (mapper == null) { yield return true; }
		Vector3 pos = mapper.gameObjects["Swipe"].transform.localPosition;
		pos.y = y;
		mapper.gameObjects["Swipe"].transform.localPosition = pos;
		mapper.gameObjects["Swipe"].transform.localScale = Vector3.one * scale;
	}
}
