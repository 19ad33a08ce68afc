/*
 * Shows and hides the main menu as a single lazily created instance, found as Panel_MainMenu in
 * the scene or instantiated from its prefab. Show moves a separate settings panel onto the canvas,
 * adds a SettingsButton to it, and starts a coroutine that every 0.3 s sets the buttons' connect
 * or disconnect animation from the FB login state until Hide sets stop. Play makes a local user if
 * none exists, then shows the loading screen, hides the menu, opens the level select scene or map
 * panel and destroys this menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleScreen : Menu
{
	public static TitleScreen instance;

	private SettingsButton settingsButton;
	private GameObject goSettings;
	private Animation settingsAnimation;
	private ObjectMapper settingsMapper;

	private static readonly int ConnectDisconnectHash = Animator.StringToHash("ConnectDisconnect");


	public static TitleScreen GetInstance()
	{
		if (instance == null)
		{
			instance = MakeInstance();
			instance.destructable = true;
		}
		return instance;
	}

	private bool stop = false;
	private bool mapLoaded = false;

	private static TitleScreen MakeInstance()
	{
		
		GameObject go = GameObject.Find("Panel_MainMenu");

		if (go == null)
		{

			// Falls back to loading the prefab only when no panel is already in the scene.
			go = (GameObject)Instantiate(Resources.Load("Prefabs/GUI/Panel_MainMenu"));
			if (go == null)
			{
				Debug.LogError("menu not found!");
				return null;
			}
		}

		return go.AddComponent<TitleScreen>();
	}

	public override void Show()
	{
		if (goSettings == null)
		{
			// Looked up once and kept for later shows and hides.
			goSettings = GameObject.Find("Panel_MainMenu_Settings");
		}
		gameObject.SetActive(true);
		goSettings.SetActive(true);
		goSettings.transform.SetParent(canvas, false);
		AudioManager.instance.Play(SoundEvent.MainMenuMusic, 1f);
		AudioManager.instance.Play(SoundEvent.MainMenuIn, 1f);
		settingsMapper = new ObjectMapper();
		settingsMapper.MapAll(goSettings);
		settingsAnimation = goSettings.GetComponent<Animation>();
		settingsButton = goSettings.AddComponent<SettingsButton>();
		// The SettingsButton takes its animator and toggles from the Settings child, though the
		// component is added to goSettings itself.
		settingsButton.Setup(settingsMapper.gameObjects["Settings"]);
		stop = false;
		StartCoroutine(CheckConnection());

		if (ServerData.instance != null)
		{
			settingsMapper.toggleButtons["Button_SFX"].isOn = !ServerData.GetInstance().IsMute();
		}

		PlayShowSettingsAnimation();
		
		settingsButton.Show();
		base.Show();

		// Moving it to the last sibling draws the settings panel above the menu.
		goSettings.transform.SetAsLastSibling();
	}

	private void PlayHideSettingsAnimation()
	{
		if (settingsAnimation != null)
		{
			foreach (AnimationState state in settingsAnimation)
			{
				// Matching ignores case, so any clip whose name contains _in or _IN plays.
				if (state.name.ToUpper().Contains("_OUT"))
				{
					settingsAnimation.Play(state.name);
				}
			}
		}
	}

	private void PlayShowSettingsAnimation()
	{
		if (settingsAnimation != null)
		{
			foreach (AnimationState state in settingsAnimation)
			{
				if (state.name.ToUpper().Contains("_IN"))
				{
					settingsAnimation.Play(state.name);
				}
			}

		}
	}

	public override void Hide()
	{

		// Stops CheckConnection at its next check, within one 0.3 s wait.
		stop = true;

		PlayHideSettingsAnimation();
		goSettings.transform.SetParent(noCanvas, false);
		settingsButton.Hide();
		base.Hide();

	}

	IEnumerator CheckConnection()
	{
		WaitForSeconds wfs = new WaitForSeconds(0.3f);
		while (!stop)
		{
			if (mapper != null)
			{
				// The animator bool is true when not logged in.
				mapper.animators["Container_Buttons"].SetBool(ConnectDisconnectHash, !UserManager.instance.isFBLoggedIn);
			}
			yield return wfs;
		}
	}

	public void Button_PlayClick()
	{
		if (UserManager.instance.me == null)
		{
			UserManager.instance.CreateLocalUser();
		}

		UserManager.instance.LoadLocalMessages();
	
		StartCoroutine(LoadMap());
	}

	IEnumerator LoadMap()
	{
		yield return new WaitForSeconds(0.3f);
		// Waits for the loading screen to finish showing before the menu is hidden beneath it.
		yield return StartCoroutine(Loading.GetInstance().DoShow());
		Hide();

		// Loads the LevelSelect scene the first time this instance plays, and shows the map panel
		// on a later play.
		if(mapLoaded == false)
		{
			mapLoaded = true;
			SceneManager.LoadScene("LevelSelect");
		}
		else
		{
			MapPanel.GetInstance().Show(null);
		}

		// Clearing the static lets the next GetInstance build a fresh menu.
		instance = null;

		// The SettingsButton lives on goSettings rather than on this object, so it is destroyed
		// separately, and its OnDestroy removes its toggle listeners.
		Destroy(settingsButton);
		Destroy(gameObject);
	}

	public void Button_ConnectClick()
	{
		// Connecting is skipped when already logged in.
		if (UserManager.instance.isFBLoggedIn)
			return;

		if (Application.internetReachability == NetworkReachability.NotReachable)
			PopupNoInternet.GetInstance().Show();
		else
			UserManager.instance.FBLogin();
	}

	public void Button_DisconnectClick()
	{
		// Disconnecting is skipped when not logged in.
		if (!UserManager.instance.isFBLoggedIn)
			return;

		UserManager.instance.LogoutFB();
	}
}
