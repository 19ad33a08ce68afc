/*
 * Popup found by name in the scene and cached on first GetInstance. OK, X and the back key all
 * hide it and then invoke onBack, which stays assigned for later closes. Other popups reopen
 * themselves through its onHide.
 */
using UnityEngine;
using System;

public class PopupNoInternet : Menu
{
	static PopupNoInternet instance = null;
	public System.Action onBack = null;
	
	public static PopupNoInternet GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	static PopupNoInternet MakeInstance(){
		GameObject app = GameObject.Find("Popup_NoInternet");
		if(app == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return app.AddComponent<PopupNoInternet>();
	}
	
	public override void Show(){
        gameObject.SetActive(true);
        isPopup = true;
		base.Show ();
	}
	
	public void Button_OKClick(){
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
