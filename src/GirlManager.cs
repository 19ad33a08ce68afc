/*
 * Drives a character's Animator and voice lines from game, tutorial, hint, HUD and menu events,
 * registered in Start or OnEnable and removed in OnDisable. girlIn tracks whether the character is
 * on screen; GoOut clears it and Jump sets it. Delayed entrances run as DoJump coroutines that act
 * only if serial is unchanged during their wait, so any later GoOut, popup or newer DoJump cancels
 * them. DoBored likewise snapshots step and gives up once a new step arrives.
 */
using System;
using System.Collections;
using UnityEngine;

public class GirlManager : MonoBehaviour
{
	/// <summary>
	/// Found in Start as the first child with an Animator; OnEnable relies on it being null to skip
	/// registering before Start has run.
	/// </summary>
	private Animator anim;

	public Camera cam;

	private bool girlIn;

	/// <summary>
	/// Last step number from onStep; DoBored compares its snapshot against it to detect player
	/// activity.
	/// </summary>
	private int step;

	/// <summary>
	/// Bumped by each DoJump, GoOut and popup show; a waiting DoJump calls Jump only if its own
	/// value is still current.
	/// </summary>
	private int serial;

	private readonly int AWESOME = Animator.StringToHash("Awesome");

	private readonly int REWARD_TEXT = Animator.StringToHash("RewardText");

	private readonly int JUMP = Animator.StringToHash("Jump");

	private readonly int DANCE = Animator.StringToHash("Dance");

	private readonly int OUT = Animator.StringToHash("Out");

	private readonly int STEPS_LEFT = Animator.StringToHash("StepsLeft");

	private readonly int RESHUFFLE = Animator.StringToHash("Reshuffle");

	private readonly int BORED = Animator.StringToHash("Bored");

	private readonly int TICKLE = Animator.StringToHash("Tickle");

	private readonly int CLEAR = Animator.StringToHash("Clear");

	/// <summary>
	/// Seconds without a new step before the Bored trigger is set.
	/// </summary>
	private readonly float BORED_TIME = 6f;

	private void Start()
	{
		if (anim == null)
		{
			foreach (Transform child in base.transform)
			{
				anim = child.GetComponent<Animator>();
				if (anim != null)
				{
					break;
				}
			}
		}
		RegisterDelegates();
	}

	private void OnEnable()
	{
		// Start registers on the first enable (anim is found there); a later enable registers
		// again what OnDisable removed.
		if (anim != null)
		{
			RegisterDelegates();
		}
	}

	private void RegisterDelegates()
	{
		// Each handler here has a matching removal in OnDisable; onShowEndPopupAfterWin shares
		// OnLose, so that popup also sends the character out.
		Game.instance.onGoalsCompleted += new Action(OnGoalsCompleted);
		Game.instance.onLose += new Action(OnLose);
		Game.instance.onStep += new Action<int>(OnStep);
		Game.instance.onRewardText += new Action<int>(OnRewardText);
		Game.instance.onNewGame += new Action<int>(OnNewGame);
		Game.instance.onShowEndPopupAfterWin += new Action(OnLose);
		Game.instance.onPlayOn += new Action(OnPlayOn);
		Game.instance.onReshuffle += new Action(OnReshuffle);
		Game.instance.tutorializer.onTutorialStart += new Action(OnTutorialStart);
		Game.instance.tutorializer.onTutorialsEnded += new Action(OnTutorialEnd);
		BoardRotateControl.instance.onRotate += new Action<int>(OnRotate);
		HUD.instance.onSettings += new Action<bool>(OnSettings);
		Game.instance.onEndIterations += new Action(OnEndIterations);
		HintManager.instance.onHideSwipeHint += new Action(OnHideSwipeHint);
		HintManager.instance.onShowSwipeHint += new Action(OnShowSwipeHint);
		if (MenuManager.instance != null)
		{
			MenuManager.instance.onShowMenu += new Action<Menu>(OnShowMenu);
			MenuManager.instance.onHideMenu += new Action<Menu>(OnHideMenu);
		}
	}

	private void OnDisable()
	{
		// Removing with a fresh delegate works because delegates compare equal by target and
		// method.
		Game.instance.onGoalsCompleted -= new Action(OnGoalsCompleted);
		Game.instance.onLose -= new Action(OnLose);
		Game.instance.onStep -= new Action<int>(OnStep);
		Game.instance.onRewardText -= new Action<int>(OnRewardText);
		Game.instance.onNewGame -= new Action<int>(OnNewGame);
		Game.instance.onShowEndPopupAfterWin -= new Action(OnLose);
		Game.instance.onPlayOn -= new Action(OnPlayOn);
		Game.instance.onReshuffle -= new Action(OnReshuffle);
		Game.instance.tutorializer.onTutorialStart -= new Action(OnTutorialStart);
		Game.instance.tutorializer.onTutorialsEnded -= new Action(OnTutorialEnd);
		BoardRotateControl.instance.onRotate -= new Action<int>(OnRotate);
		HUD.instance.onSettings -= new Action<bool>(OnSettings);
		Game.instance.onEndIterations -= new Action(OnEndIterations);
		HintManager.instance.onHideSwipeHint -= new Action(OnHideSwipeHint);
		HintManager.instance.onShowSwipeHint -= new Action(OnShowSwipeHint);
		if (MenuManager.instance != null)
		{
			MenuManager.instance.onShowMenu -= new Action<Menu>(OnShowMenu);
			MenuManager.instance.onHideMenu -= new Action<Menu>(OnHideMenu);
		}
	}

	private void OnWin()
	{
		anim.SetBool(this.BORED, false);
		AudioManager.instance.Play(SoundEvent.GirlDinnerTime, 1f);
		anim.SetTrigger(this.DANCE);
	}

	private void OnGoalsCompleted()
	{
		OnWin();
	}

	private void OnStep(int step)
	{
		this.step = step;
		// StepsLeft is read from the board's goal, not from the step argument.
		anim.SetInteger(this.STEPS_LEFT, Game.instance.board.state.goal.stepsLeft);
		anim.SetBool(this.BORED, false);
	}

	private void OnEndIterations()
	{
		anim.SetInteger(this.STEPS_LEFT, Game.instance.board.state.goal.stepsLeft);
		StartCoroutine(DoBored());
	}

	private void OnRewardText(int num)
	{
		if (Game.instance.tutorializer.tutorialActive)
		{
			return;
		}
		if (MenuManager.instance != null && MenuManager.instance.MenuActive(WordOfTheDayBanner.GetInstance()))
		{
			return;
		}
		if (ServerData.instance && ServerData.instance.useWordOfTheDay && !PanelDailyFinish.GetInstance().isHidden)
		{
			return;
		}
		// Any value up to 3 is replaced by a random 0 to 3, since the int Random.Range excludes
		// its maximum; 4 keeps its own line, and above 4 only the Animator int is set, with no
		// sound.
		if (num <= 3)
		{
			num = UnityEngine.Random.Range(0, 4);
		}
		switch (num)
		{
		case 0:
			AudioManager.instance.Play(SoundEvent.GirlLucious, 1f);
			break;
		case 1:
			AudioManager.instance.Play(SoundEvent.GirlExquisite, 1f);
			break;
		case 2:
			AudioManager.instance.Play(SoundEvent.GirlScrumptious, 1f);
			break;
		case 3:
			AudioManager.instance.Play(SoundEvent.GirlCelestial, 1f);
			break;
		case 4:
			AudioManager.instance.Play(SoundEvent.GirlOhLaLa, 1f);
			break;
		}
		anim.SetInteger(this.REWARD_TEXT, num);
		anim.SetTrigger(this.AWESOME);
	}

	private void ResetTriggers()
	{
		anim.ResetTrigger(this.DANCE);
		anim.ResetTrigger(this.AWESOME);
		anim.ResetTrigger(this.OUT);
		anim.ResetTrigger(this.JUMP);
		anim.SetInteger(this.STEPS_LEFT, 30);
		anim.ResetTrigger(this.RESHUFFLE);
		anim.ResetTrigger(this.TICKLE);
		anim.ResetTrigger(this.BORED);
		// girlIn is rebuilt from the Animator: false while the base layer is in the Out or Clear
		// state, true otherwise.
		girlIn = !(anim.GetCurrentAnimatorStateInfo(0).shortNameHash == this.OUT) && !(anim.GetCurrentAnimatorStateInfo(0).shortNameHash == this.CLEAR);
	}

	private void OnNewGame(int level)
	{
		ResetTriggers();
		StartCoroutine(DoNewGame());
	}

	private void Jump()
	{
		// Does nothing while the daily finish panel shows under word of the day or when the
		// character is already in; otherwise clears any pending Awesome so Jump is not overridden.
		if (ServerData.instance && ServerData.instance.useWordOfTheDay && !PanelDailyFinish.GetInstance().isHidden)
		{
			return;
		}
		if (girlIn)
		{
			return;
		}
		anim.ResetTrigger(this.AWESOME);
		anim.SetTrigger(this.JUMP);
		girlIn = true;
	}

	private IEnumerator DoNewGame()
	{
		// A one second delay after a new game; during a tutorial neither the entrance nor the
		// boredom timer starts.
		yield return new WaitForSeconds(1f);
		if (Game.instance.tutorializer.tutorialActive)
		{
			yield break;
		}
		StartCoroutine(DoJump(0.1f));
		StartCoroutine(DoBored());
	}

	private void GoOut()
	{
		anim.SetTrigger(this.OUT);
		// Bumping serial cancels any DoJump still waiting, so a delayed jump cannot follow right
		// after leaving.
		this.serial++;
		girlIn = false;
	}

	private void OnLose()
	{
		GoOut();
	}

	private void OnPlayOn()
	{
		ResetTriggers();
		Jump();
	}

	private void OnReshuffle()
	{
		anim.SetTrigger(this.RESHUFFLE);
	}

	private IEnumerator DoBored()
	{
		// Snapshots step and waits BORED_TIME; exits if a step arrived or the state is already
		// bored or preBored, otherwise sets Bored, polls each frame until preBored is reached, and
		// plays the sound only if still no step came.
		int currentStep = step;
		yield return new WaitForSeconds(this.BORED_TIME);
		if (currentStep != step)
		{
			yield break;
		}
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("bored"))
		{
			yield break;
		}
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("preBored"))
		{
			yield break;
		}
		anim.SetTrigger(this.BORED);
		while (currentStep == step && !anim.GetCurrentAnimatorStateInfo(0).IsName("preBored"))
		{
			yield return true;
		}
		if (currentStep != step)
		{
			yield break;
		}
		AudioManager.instance.Play(SoundEvent.GirlUmph, 1f);
	}

	private void OnRotate(int angle)
	{
	}

	private void OnSettings(bool val)
	{
		if (MenuManager.instance != null && MenuManager.instance.HasPopups())
		{
			return;
		}
		// True sends the character out and false brings it back after 0.3 s, unless popups are
		// open.
		if (val)
		{
			GoOut();
		}
		else
		{
			StartCoroutine(DoJump(0.3f));
		}
	}

	private IEnumerator DoJump(float time)
	{
		// Polls each frame while the daily finish panel shows, before taking a serial ticket, so
		// the delay starts only after the panel hides.
		while (ServerData.instance && ServerData.instance.useWordOfTheDay && !PanelDailyFinish.GetInstance().isHidden)
		{
			yield return true;
		}
		// With serial at 5 the ticket is 6; a GoOut during the wait raises serial to 7, 7 differs
		// from 6, and the jump is dropped.
		int currentSerial = ++this.serial;
		yield return new WaitForSeconds(time);
		if (this.serial != currentSerial)
		{
			yield break;
		}
		if (anim == null)
		{
			yield break;
		}
		if (Game.instance.tutorializer.tutorialActive)
		{
			yield break;
		}
		if (Game.instance.quitting)
		{
			yield break;
		}
		if (Game.instance.isOver)
		{
			yield break;
		}
		if (HUD.instance.settingsOpen)
		{
			yield break;
		}
		if (HUD.instance.swipeHintActive)
		{
			yield break;
		}
		Jump();
	}

	private void OnTutorialStart()
	{
	}

	private void OnTutorialEnd()
	{
		StartCoroutine(DoJump(0.3f));
	}

	private void OnShowSwipeHint()
	{
		if (girlIn)
		{
			GoOut();
		}
	}

	private void OnHideSwipeHint()
	{
		// The tutorializer null check lets this run even when no tutorializer exists.
		if (!girlIn && (Game.instance.tutorializer == null || !Game.instance.tutorializer.tutorialActive))
		{
			StartCoroutine(DoJump(0.3f));
		}
	}

	private void OnShowMenu(Menu menu)
	{
		if (ServerData.debugLog)
		{
			Debug.Log("On Show " + menu.gameObject.name);
		}
		if (!HUD.instance.setup)
		{
			return;
		}
		// Non-popup menus change nothing; for a popup the character leaves, and serial is bumped
		// even if it was already out, cancelling pending jumps.
		if (!MenuManager.GetInstance().HasPopups())
		{
			return;
		}
		if (girlIn)
		{
			GoOut();
		}
		this.serial++;
	}

	private void OnHideMenu(Menu menu)
	{
		if (!HUD.instance.setup)
		{
			return;
		}
		// Returns while any popup remains, so the character comes back only after the last popup
		// closes.
		if (MenuManager.instance.HasPopups())
		{
			return;
		}
		if (!girlIn)
		{
			if (Game.instance.tutorializer == null || !Game.instance.tutorializer.tutorialActive)
			{
				StartCoroutine(DoJump(1f));
			}
			// Each DoJump takes a fresh serial, so when both start here only the second can call
			// Jump.
			if (ServerData.instance != null && ServerData.instance.useWordOfTheDay && menu == PanelDailyFinish.GetInstance())
			{
				StartCoroutine(DoJump(1f));
			}
		}
	}
}
