using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using Facebook.Unity;

/// <summary>
/// Buy booster popup.
/// </summary>
public class BuyBoosterPopup : Menu {
	
	/// <summary>
	/// The instance.
	/// </summary>
	private static BuyBoosterPopup instance;
	
	/// <summary>
	/// The gems text.
	/// </summary>
	private Text gemsText;
	
	/// <summary>
	/// The on back.
	/// </summary>
	public Action onBack;
	
	/// <summary>
	/// The gems.
	/// </summary>
	private int gems;
	
	/// <summary>
	/// The amount.
	/// </summary>
	private int amount;
	
	/// <summary>
	/// The type of the booster.
	/// </summary>
	private Booster.BoosterType boosterType;
	
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	public static BuyBoosterPopup GetInstance() {
		
		// The component is added lazily to an existing scene object, so this returns null if
		// "Popup_BuyBooster" is not in the scene.
		if (instance == null) {
			instance = MakeInstance();
		}
		
		return instance;
		
	}
	
	/// <summary>
	/// Makes the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	private static BuyBoosterPopup MakeInstance() {
	
		GameObject menuObject = GameObject.Find("Popup_BuyBooster");
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return menuObject.AddComponent<BuyBoosterPopup>();
	
	}
	
	/// <summary>
	/// Show the specified boosterType.
	/// </summary>
	/// <param name="boosterType">Booster type.</param>
	public void Show(Booster.BoosterType boosterType) {
				
		gameObject.SetActive(true);
		isPopup = true;
		
		// Taken from the mapper on every Show, since Update reads gemsText as soon as the popup is
		// visible.
		gemsText = mapper.texts["Number_GemsIndicator"];
		
		this.boosterType = boosterType;
		
		Hashtable boostersData = ServerData.instance.GetBoosterData(boosterType);
		
		mapper.texts["Text_Title"].text = boostersData["Title"].ToString();
		mapper.texts["Text_PackName"].text = boostersData["PackName"].ToString();
		mapper.texts["Text_Description"].text = boostersData["Description"].ToString();
		
		// Server values arrive as longs and are narrowed to int; the price and pack size stay
		// fixed until the next Show.
		gems = (int) UVUtil.ToLong(boostersData["Gems"]);
		amount = (int) UVUtil.ToLong(boostersData["AmountPerPack"]);
		
		mapper.texts["Button_Number_Gems"].text = gems.ToString();
		
		switch (boosterType) {
			case Booster.BoosterType.Cross:
				// Only Cross and SuperBomb pick a pack animation; other types keep whatever "Pack"
				// value the animator already holds.
				mapper.animators["Container"].SetInteger("Pack", 2);
				break;
			case Booster.BoosterType.SuperBomb:
				mapper.animators["Container"].SetInteger("Pack", 1);
				break;
			default:
				break;
		}
		
		base.Show();
		
	}
	
	/// <summary>
	/// Raises the button buy pack01 event.
	/// </summary>
	public void Button_Buy_Pack01Click() {
		
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Hide();
			PopupNoInternet.GetInstance().Show();
			return;
		}
		
		// The gems are taken locally first and then saved to the cloud; the metric records the
		// amount and price charged.
		if (UserManager.instance.me.gems >= gems) {
			
			UserManager.instance.me.gems -= gems;
			
			UserManager.instance.me.AddBooster(boosterType, amount);
			
			UserManager.instance.SaveUserDataAndScoresOnCloud();
			
			MetricsManager.GetInstance().NotifyBuyBooster(boosterType, amount, gems);
			
			Hide();
			
		}
		else {
			
			Hide();
			// Subscribed before showing the gems shop so that closing it reopens this popup with
			// the same booster type.
			GemsPopup.GetInstance().onHide += OnHideGemsPopup;
			GemsPopup.GetInstance().Show("Buy Booster");
			
		}
		
	}
	
	/// <summary>
	/// Ons the hide gems popup.
	/// </summary>
	private void OnHideGemsPopup() {
		// Unsubscribes at once so the handler fires a single time for each trip to the gems shop.
		GemsPopup.GetInstance().onHide -= OnHideGemsPopup;
		// The parameterless Show reuses the last boosterType and price fields without reloading
		// server data.
		Show();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		if (isHidden) return;
		gemsText.text = UserManager.instance.me.gems.ToString();
	}
	
	/// <summary>
	/// Raises the button x event.
	/// </summary>
	public void Button_XClick() {
		Hide();
		if (onBack != null) onBack();
	}
	
	/// <summary>
	/// Raises the back event.
	/// </summary>
	override protected void OnBack() {
		// The device back button behaves exactly like the close button, including the onBack
		// callback.
		Button_XClick();
	}
	
}
