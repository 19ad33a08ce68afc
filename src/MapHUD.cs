/*
 * The map's heads-up panel, kept as a lazily found singleton. While visible, it refreshes lives,
 * the energy timer, gems and the request count every frame. Buttons open the energy, gems and
 * messages popups, and settings-back returns to the title screen. Hooks on MenuManager hide the
 * panel when other menus open over the active map and show it again once no other popup remains.
 * Setup runs once, from the first Show, so Show must precede Hide and the handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapHUD : Menu {
	private static MapHUD instance;

	public Action onClearData;

	private Text energyLeftText;
	private Text energyFullText;

	private Text gemsText;
	private Text messageCountText;

	private bool ready;

	private SettingsButton settingsButton;

	private int clearAllCount = 0;
	/// <summary>
	/// Counts presses toward enabling unlockAll.
	/// </summary>
	private int count = 0;

	public static MapHUD GetInstance() {
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}
	
	/// <summary>
	/// Looks up the object named Panel_Map_Hud and adds this component to it. When the object is
	/// absent, this logs an error and returns null, so the next GetInstance searches again.
	/// </summary>
	private static MapHUD MakeInstance() {
		GameObject menuObject = GameObject.Find("Panel_Map_Hud");
		
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		
		var menu = menuObject.AddComponent<MapHUD>();
		return menu;
	}

	private void Setup() {
		// The ready flag lets Show call Setup every time while handlers and the settings button
		// are created only once.
		if (ready) {
			return;
		}

		energyLeftText = mapper.texts["Number_Lives"];
		energyFullText = mapper.texts["Text_Full"];

		gemsText = mapper.texts["Number_GemsIndicator"];

		MenuManager.instance.onShowMenu += OnShowMenu;
		MenuManager.instance.onHideMenu += OnHideMenu;

		settingsButton = gameObject.AddComponent<SettingsButton>();
		settingsButton.Setup(mapper.gameObjects["Settings"]);
		settingsButton.onBack += OnSettingsBack;

		messageCountText = mapper.texts["Number_Messages"];
		
		ignoreAndroidBack = true;
		isPopup = true;

		ready = true;
	}

	public override void Show() {
		gameObject.SetActive(true);
		Setup();
		// The settings button exists only after Setup, which is why Setup runs before this line.
		settingsButton.Show();

		base.Show();
	}

	/// <summary>
	/// Counters are refreshed every frame only while shown; each helper repeats the isHidden guard
	/// for direct calls.
	/// </summary>
	private void Update() {
		if (isHidden) {
			return;
		}

		UpdateEnergyCounter();
		UpdateGemsCounter();
		UpdateMessagesCounter();
	}

	private void UpdateEnergyCounter() {
		if (isHidden) return;

		if (EnergySystem.instance == null) {
			return;
		}

		energyLeftText.text = EnergySystem.instance.energyLeft.ToString();
		energyFullText.text = EnergySystem.instance.timeRemainingString;
	}

	private void UpdateMessagesCounter() {
		if (isHidden) return;

		int requestsCount = 0;
		// A missing user manager or request list counts as zero messages.
		if (UserManager.instance != null && UserManager.instance.requests != null) {
			requestsCount = UserManager.instance.requests.Count;
		} else {
			requestsCount = 0;
		}

		messageCountText.text = requestsCount.ToString();

	}

	private void UpdateGemsCounter() {
		if (isHidden) return;

		if (UserManager.instance == null) {
			return;
		}

		// Without a current user, the previous gem text is left in place.
		if (UserManager.instance.me != null) {
			gemsText.text = UserManager.instance.me.gems.ToString();
		}
	}

	public void Button_LivesClick() {
		Hide();
		EnergyPopup.GetInstance().Show();
	}
	
	public void Button_GemsClick() {
		Hide();
		// The HUD is hidden first, so the no-internet or gems popup takes over the screen either
		// way.
		if (ServerData.GetInstance().GetGemPacksForSale() == null || Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.LogWarning("No Gem Packs For sale");
			PopupNoInternet.GetInstance().Show();
			return;	
		}

		GemsPopup.GetInstance().Show("Map");
	}

	public void Button_NewGameClick() {
		UnlockAll();
	}

	public void Button_MessagesClick() {
		Debug.Log("Messages Click");
		MessagesPopup.GetInstance().Show();
	}

	/// <summary>
	/// Example: presses 1 to 4 do nothing and press 5 turns unlockAll on. Press 6 finds it on,
	/// turns it off and resets the count, and both changes refresh the map buttons.
	/// </summary>
	private void UnlockAll() {
		if (LevelPersistence.GetInstance().unlockAll == true) {
			LevelPersistence.GetInstance().unlockAll = false;
			count = 0;
			MapPanel.GetInstance().UpdateButtons();
		} else {
			if (++count == 5) {
				LevelPersistence.GetInstance().unlockAll = true;
				MapPanel.GetInstance().UpdateButtons();
			}
		}
	}

	/// <summary>
	/// Ignores itself and the daily challenge popup. While the map menu is active, the HUD hides
	/// when HasPopups, given a list holding this HUD, returns true; otherwise any other menu hides
	/// a visible HUD.
	/// </summary>
	private void OnShowMenu(Menu menu) {
		if (menu == this) {
			return;
		}
		if (DailyChallengePopup.hasInstance && menu == DailyChallengePopup.GetInstance()) {
			return;
		}
		
		if (MapPanel.GetInstance().menuActive) {
			if (MenuManager.instance.HasPopups(new List<Menu>() {this})) {
				Hide();
			}
		} else if (!isHidden) {
			Hide();
		}
	}

	/// <summary>
	/// Uses settingsButton from Setup, so Show must have run at least once.
	/// </summary>
	public override void Hide() {
		settingsButton.Hide();
		base.Hide();
	}

	private void OnHideMenu(Menu menu) {
		if (menu == this) {
			return;
		}

		// The daily challenge popup is ignored here only while DailyWordManager reports it active.
		if (DailyWordManager.IsActive() && menu == DailyChallengePopup.GetInstance()) {
			return;
		}
		if (MapPanel.GetInstance().menuActive) {
			if (MenuManager.instance.HasPopups(new List<Menu>() {this}) == false) {
				Show();
			}
		}

	}
	
	public void OnSettingsBack() {
		// Settings-back does nothing during an active tutorial. Otherwise it leaves the map for
		// the title screen and also hides the daily challenge popup when one exists.
		if (Game.instance != null && Game.instance.tutorializer != null && Game.instance.tutorializer.tutorialActive) {
			return;
		}
		Hide();
		MapPanel.GetInstance().Hide();
		TitleScreen.GetInstance().Show();
		if (DailyChallengePopup.hasInstance) {
			DailyChallengePopup.GetInstance().Hide();
		}
	}
}
