/*
 * Drives a settings panel's open and closed states through two Animator bools, and wires the
 * panel's toggles to handlers. Setup maps the given object with ObjectMapper and attaches the
 * listeners, so it must run before Show, Hide, Open or Close, which all use the mapper and
 * animator. Show and Hide register or remove the Android back handler and slide the whole panel in
 * or out, and both end in the closed state. Open and Close set the open bool, play a sound, show
 * or hide the daily challenge popup and report through onSettings. The sound and orientation
 * toggles are stored inverted in ServerData.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class SettingsButton : MonoBehaviour
{
	private ObjectMapper mapper;
	private Animator settingsAnimator;
	public Action<bool> onSettings;
	public Action onBack;

	/// <summary>
	/// Set by Open and cleared by Close, and read only so that Close plays the closing sound just
	/// when the panel was open.
	/// </summary>
	private bool isOpen = false;

	private static readonly int settingsBringInOutHash = Animator.StringToHash("BringIn_BringOut");
	private static readonly int settingsOpenCloseHash = Animator.StringToHash("Close_Open");

	public void Setup(GameObject go)
	{
		mapper = new ObjectMapper();
		mapper.MapAll(go);
		mapper.MapButtonsToScript(this);

		settingsAnimator = go.GetComponent<Animator>();

		// Button_Settings is indexed without a ContainsKey check, so the panel must contain it,
		// while the other toggles are wired only when present.
		mapper.toggleButtons["Button_Settings"].onValueChanged.AddListener(OnSettingsClick);
		if (mapper.toggleButtons.ContainsKey("Button_LockOrientation"))
			mapper.toggleButtons["Button_LockOrientation"].onValueChanged.AddListener(OnLockOrientationClick);
		if (mapper.toggleButtons.ContainsKey("Button_Promo"))
			mapper.toggleButtons["Button_Promo"].onValueChanged.AddListener(OnPromoClick);
		if (mapper.toggleButtons.ContainsKey("Button_SFX"))
			mapper.toggleButtons["Button_SFX"].onValueChanged.AddListener(OnSFXClick);
		if (mapper.toggleButtons.ContainsKey("Button_Contact"))
			mapper.toggleButtons["Button_Contact"].onValueChanged.AddListener(OnContactClick);
	}

	/// <summary>The panel's toggles outlive the menu that set them up: its listeners leave with it.</summary>
	void OnDestroy()
	{
		// A component whose Setup never ran has no mapper and no listeners to remove.
		if (mapper == null) return;
		foreach (Toggle toggle in mapper.toggleButtons.Values)
		{
			toggle.onValueChanged.RemoveListener(OnSettingsClick);
			toggle.onValueChanged.RemoveListener(OnLockOrientationClick);
			toggle.onValueChanged.RemoveListener(OnPromoClick);
			toggle.onValueChanged.RemoveListener(OnSFXClick);
			toggle.onValueChanged.RemoveListener(OnContactClick);
		}
	}

	public void Show()
	{
		AndroidButtonsHandler.SetOnBack(OnBack);
		// False brings the panel in and Hide sets it true to take it out; the open state is a
		// separate bool.
		settingsAnimator.SetBool(settingsBringInOutHash, false);
			
		if (ServerData.instance != null)
		{
			if (mapper.toggleButtons.ContainsKey("Button_SFX"))
				mapper.toggleButtons["Button_SFX"].isOn = !ServerData.GetInstance().IsMute();

			if (mapper.toggleButtons.ContainsKey("Button_LockOrientation"))
				mapper.toggleButtons["Button_LockOrientation"].isOn = !ServerData.GetInstance().IsRotateLock();
		}
		// Show always leaves the panel closed.
		Close();
	}

	public void Hide()
	{
		AndroidButtonsHandler.RemoveOnBack(OnBack);

		settingsAnimator.SetBool(settingsBringInOutHash, true);
		Close();
	}

	public void Open()
	{
		AudioManager.instance.Play(SoundEvent.SettingsIn, 1f);
		settingsAnimator.SetBool(settingsOpenCloseHash, true);
		isOpen = true;

		// The popup follows the panel when there is no ServerData or word of the day is enabled;
		// Close uses the same test to hide it.
		if (ServerData.instance == null || ServerData.instance.useWordOfTheDay)
			DailyChallengePopup.GetInstance().Show();
		if (onSettings != null)
			onSettings(true);
	}

	public void Close()
	{
		
		if (isOpen)
		{
			AudioManager.instance.Play(SoundEvent.SettingsOut, 1f);
		}

		isOpen = false;
		
		if (ServerData.instance == null || ServerData.instance.useWordOfTheDay)
			DailyChallengePopup.GetInstance().Hide();

		settingsAnimator.SetBool(settingsOpenCloseHash, false);
		if (onSettings != null)
			onSettings(false);
	}

	public bool IsOpen()
	{
		// Reads the animator bool rather than the isOpen field, so it reflects what Open or Close
		// last set on the animator.
		return settingsAnimator.GetBool(settingsOpenCloseHash);
	}

	public void OnSettingsClick(bool val)
	{
		// The toggle's value is ignored; each change flips the panel from its current animator
		// state.
		bool isOpen = IsOpen();
		if (isOpen)
			Close();
		else
			Open();
	}

	public void BG_BlackClick()
	{
		Debug.Log("BG_BLACKCLICK");
		Close();
	}
		
	public void OnPromoClick(bool value)
	{
		AudioManager.instance.ButtonClick("Promo");
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			if (PromoManager.GetInstance().hasActivePromos)
			{
				PromoManager.GetInstance().GetPromoCode();
			}
			else
			{
				Debug.Log("No Active Promo Code");
			}
		}
		else
		{
			PopupNoInternet.GetInstance().Show();
		}
	}

	public void OnSFXClick(bool val)
	{
		// The second argument is 1.5 when switched on and 1 when off.
		AudioManager.instance.Play(SoundEvent.SettingsToggle, val ? 1.5f : 1f);
		if (ServerData.instance != null)
			ServerData.GetInstance().SetMute(!val);
		else
			Debug.Log("Server Data not present");
	}

	public void OnLockOrientationClick(bool val)
	{
		AudioManager.instance.Play(SoundEvent.SettingsToggle, val ? 1.5f : 1f);
		if (ServerData.instance != null)
			ServerData.GetInstance().SetRotateLock(!val);
		else
			Debug.Log("Server Data not present");
	}

	public void Button_BackClick()
	{
		
		// While the title screen is visible, back quits the application; elsewhere it closes the
		// panel and hands off to onBack.
		if (TitleScreen.instance != null && !TitleScreen.instance.isHidden)
		{
			Application.Quit();
			Debug.Log("QUIT");
		}
		else 
		{
			Close();
			if (onBack != null)
				onBack();
		}
	}

	private void OnBack()
	{

		// The back button does nothing while a tutorial is active.
		if (Game.instance != null && Game.instance.tutorializer != null &&  Game.instance.tutorializer.tutorialActive)
		{
			return;
		}


		if (IsOpen())
		{
			Debug.Log("Settings Open!");
			Close();
		}
		else
		{
			Open();
		}
	}

	public void OnContactClick(bool val)
	{
		UVUtil.ContactUs();
	}
}
