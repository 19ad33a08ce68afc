/*
 * Loading popup found by its scene path and cached as a singleton. Show sets the static isShowing
 * flag and Hide clears it. While the flag is set, Update moves the popup to the last sibling each
 * frame so it draws above other UI.
 */
using UnityEngine;

public class PopupLoadingAppStore : Menu {

	public static PopupLoadingAppStore instance = null;
	public static bool isShowing = false;
	
	public static PopupLoadingAppStore GetInstance(){
		if (instance != null) {
			return instance;
		}
		GameObject app = GameObject.Find ("Canvas/Popup_LoadingAppstore");
		if (app == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		instance = app.AddComponent<PopupLoadingAppStore>();
		return instance;
	}
	
	public override void Show(){
		gameObject.SetActive (true);
		BaseShow ();
		isShowing = true;
	}
	
	public override void Hide(){
		BaseHide ();
		isShowing = false;
	}

	void Update(){
		if (isShowing) {
			transform.SetAsLastSibling();
		}
	}
}
