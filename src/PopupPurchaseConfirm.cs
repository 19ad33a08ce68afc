/*
 * Popup reporting the result of a gem purchase. Show sets the Container animator's ConfirmedFailed
 * flag to success, writes the product's gem count into either the confirmed or the failed text,
 * and shows the current balance. Continue, X and back all hide it and call onBack.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PopupPurchaseConfirm : Menu
{
	static PopupPurchaseConfirm instance = null;
	public System.Action onBack = null;
	
	Animator ainm;
	Text gemsText;
	
	public static PopupPurchaseConfirm GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	static PopupPurchaseConfirm MakeInstance(){
		GameObject app = GameObject.Find("Popup_PurchaseConfirm");
		if(app == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return app.AddComponent<PopupPurchaseConfirm>();
	}
	
	public void Show(bool success, DorberiaProduct product){
		gameObject.SetActive (true);
		isPopup = true;
		mapper.animators ["Container"].SetBool ("ConfirmedFailed", success);
		if (success) {
			mapper.texts ["Number_Gems_Confirmed"].text = product.getGems().ToString();
		} else {
			mapper.texts ["Number_Gems_Failed"].text = product.getGems().ToString();			
		}
		gemsText = mapper.texts ["Number_GemsIndicator"];
		// Reads UserManager.instance directly, so Show expects a UserManager to exist.
		gemsText.text = UserManager.instance.me.gems.ToString();
		base.Show ();
	}
	
	public void Button_ContinueClick(){
		Button_XClick ();
	}
	
	public void Button_XClick(){
		Hide ();
		if (onBack != null) {
			onBack();
		}
	}

	protected override void OnBack(){
		Button_XClick ();
	}
}
