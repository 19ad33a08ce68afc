using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Energy popup.
/// </summary>
public class EnergyPopup : Menu {
	
	/// <summary>
	/// The instance.
	/// </summary>
	private static EnergyPopup instance;

	/// <summary>
	/// The on back.
	/// </summary>
	public Action onBack;
	
	/// <summary>
	/// The on refill.
	/// </summary>
	public Action onRefill;
	
	/// <summary>
	/// The on ask friends.
	/// </summary>
	public Action onAskFriends;
	
	/// <summary>
	/// The time text.
	/// </summary>
	public Text timeText;
	
	/// <summary>
	/// The lives text.
	/// </summary>
	public Text livesText;
	
	/// <summary>
	/// The animator.
	/// </summary>
	public Animator anim;
	
	/// <summary>
	/// The fullness hash.
	/// </summary>
	private static readonly int fullnessHash = Animator.StringToHash("Fullness");
	
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	public static EnergyPopup GetInstance() {
		
		if (instance == null) {
			instance = MakeInstance();
		}
		
		return instance;
		
	}
	
	/// <summary>
	/// Makes the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	private static EnergyPopup MakeInstance() {
	
		GameObject menuObject = GameObject.Find("Popup_GetLives");
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return menuObject.AddComponent<EnergyPopup>();
	
	}
	
	/// <summary>
	/// Show this instance.
	/// </summary>
	public override void Show() {
		
		gameObject.SetActive (true);
		isPopup = true;		
		SetFullness ();
		
		base.Show ();
		
	}
	
	/// <summary>
	/// Sets the fullness.
	/// </summary>
	private void SetFullness() {
		
		if (EnergySystem.instance == null) return;
		if (anim == null) return;
		
		// Fullness 2 is a full bar, 1 partly filled and 0 empty; only the empty state fills the
		// refill price and the gem balance.
		if (EnergySystem.instance.fullEnergey) {
			anim.SetInteger (fullnessHash, 2);
		}
		else if (EnergySystem.instance.energyLeft > 0) {
			anim.SetInteger (fullnessHash, 1);
		}
		else {
			anim.SetInteger (fullnessHash, 0);

			// The price shown here and the one charged in Button_RefillClick both read
			// GEMS_FOR_REFILL.
			mapper.texts ["Number_Gems"].text = ServerData.instance.GEMS_FOR_REFILL.ToString ();

			if (UserManager.instance != null && UserManager.instance.me != null) {
				mapper.texts ["Number_GemsIndicator"].text = UserManager.instance.me.gems.ToString ();
			}
		
		}
		
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
		
		// anim stays null until Start, and SetFullness returns early until then, so an earlier
		// Show still works.
		timeText = mapper.texts["Number_Time"];
		livesText = mapper.texts["Number_Lives"];
			
		anim = mapper.animators["Container"];
		
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		
		if (isHidden) return;
		
		if (EnergySystem.instance == null) return;
		
		livesText.text = EnergySystem.instance.energyLeft.ToString();
		timeText.text = EnergySystem.instance.timeRemainingString;
		
		// Runs every frame so the state follows energy gained while the popup is open.
		SetFullness();
		
	}
	
	/// <summary>
	/// Raises the button refill event.
	/// </summary>
	public void Button_RefillClick() {
		
		// Price
		
		int price = ServerData.instance.GEMS_FOR_REFILL;
		
		if (ServerData.debugLog) Debug.Log ("Button_RefillClick");
		
		// No Internet
		
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Hide ();
			// The handler removes itself, so only this trip to the no-internet popup reopens this
			// popup.
			PopupNoInternet.GetInstance ().onHide += OnHideNoInternet;
			PopupNoInternet.GetInstance ().Show ();
			return;
		}
		
		if (UserManager.instance.me.gems >= price) {
			if (ServerData.debugLog) Debug.Log ("Buy Refill");
			
			UserManager.instance.me.gems -= price;
			
			// A refill grants the full energy amount; the cloud save comes after both the charge
			// and the grant.
			EnergySystem.instance.GetEnergy(EnergySystem.instance.energyFull);
			
			UserManager.instance.SaveUserDataAndScoresOnCloud();

			MetricsManager.GetInstance().NotifyBuyLives(EnergySystem.instance.energyFull, price);
			
			Hide ();
			
			if (ServerData.debugLog) Debug.Log ("E : " + EnergySystem.instance.energyLeft);
			
			if (onRefill != null) onRefill ();
			
		}
		else {
			
			if (ServerData.debugLog) Debug.Log ("Buy Gems");
			
			Hide ();
			
			// Same pattern as the booster popup: closing the gems shop reopens this popup once, as
			// the handler removes itself.
			GemsPopup.GetInstance().onHide += OnHideGemsPopup;
			GemsPopup.GetInstance().Show("Buy Booster");
			
		}
		
	}
	
	/// <summary>
	/// Ons the hide gems popup.
	/// </summary>
	private void OnHideGemsPopup() {
		GemsPopup.GetInstance().onHide -= OnHideGemsPopup;
		Show();
	}

	private void OnHideNoInternet() {
		PopupNoInternet.GetInstance().onHide -= OnHideNoInternet;
		Show();
	}

	private void OnHidePopupLives() {
		PopupLives.GetInstance().onHide -= OnHidePopupLives;
		Show();
	}
	
	/// <summary>
	/// Asks the friends.
	/// </summary>
	private void AskFriends() {
		
		Hide ();
		
		if (!UserManager.instance.isFBLoggedIn) {
			// Waits for the connect popup to close and then retries, or reopens this popup if
			// login failed.
			MenuManager.instance.onHideMenu += OnHideConnect;
			UserManager.instance.FBLogin();
			return;
		}
		
		// Removed again when the lives popup hides, so this popup comes back once per ask.
		PopupLives.GetInstance().onHide += OnHidePopupLives;
		
		PopupLives.GetInstance().Show(PopupLives.State.Ask);
		
		if (onAskFriends != null) onAskFriends();
		
	}
	
	/// <summary>
	/// Ons the hide connect.
	/// </summary>
	/// <param name="menu">Menu.</param>
	private void OnHideConnect(Menu menu) {
		// Other menus closing are ignored; the handler detaches only when the connect popup
		// closes.
		if (menu == PopupFBConnect.GetInstance()) {
			MenuManager.instance.onHideMenu -= OnHideConnect;
			if (!UserManager.instance.isFBLoggedIn) {
				Show ();
				return;
			}
			AskFriends ();
		}
	}
	
	/// <summary>
	/// Raises the button ask friends empty event.
	/// </summary>
	public void Button_AskFriends_EmptyClick() {
		AskFriends ();
	}
	
	/// <summary>
	/// Raises the button ask friends full event.
	/// </summary>
	public void Button_AskFriends_FullClick() {
		AskFriends ();
	}
	
	/// <summary>
	/// Raises the button x event.
	/// </summary>
	public void Button_XClick() {
		Hide();
		
		if (onBack != null) onBack();
		
	}
	
	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	/// <param name="pauseStatus">If set to <c>true</c> pause status.</param>
	void OnApplicationPause (bool pauseStatus) {
		// Energy may refill while the app is paused, so the display is refreshed on pause and
		// resume.
		SetFullness();
	}
	
	/// <summary>
	/// Raises the back event.
	/// </summary>
	override protected void OnBack() {
		Button_XClick();
	}
	
}
