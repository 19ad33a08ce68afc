/*
 * Info popup with a title and body supplied by the caller. It is taken from the scene or, when
 * none is found, built from a Resources prefab. OK, X and back all hide it and then call onBack.
 */
using UnityEngine;
using System;

public class PopupFBNotAvailable : Menu
{
	static PopupFBNotAvailable instance = null;
	public System.Action onBack = null;
	
	public static PopupFBNotAvailable GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	static PopupFBNotAvailable MakeInstance(){
		GameObject app = GameObject.Find("Popup_FB_NotAvailable");
		if(app == null){
			app = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/Popup_FB_NotAvailable"));
		}
		if(app == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return app.AddComponent<PopupFBNotAvailable>();
	}
	
	public void Show(string title, string body){
		mapper.texts["Text_Title"].text = title;
		mapper.texts["Text_Description"].text = body;
		Show();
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

	public void Button_GoogleClick(){
		// Application.ExternalEval runs JavaScript in the hosting web page, here sending the top
		// window to the store URL held by ServerData; the app store button does the same.
		Application.ExternalEval("window.top.location.href = '" + ServerData.facebookStoreURL + "';");
	}

	public void Button_AppstoreClick(){
		Button_GoogleClick ();
	}
}
