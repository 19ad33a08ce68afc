/*
 * Loading panel found by its scene path and cached as a singleton. Show activates it, sets
 * isShowing and brings it to the front; Hide also hides the Loading overlay.
 */
using UnityEngine;

public class PanelMapLoading : Menu
{
	public static PanelMapLoading instance = null;
	public static bool isShowing = false;

	public static PanelMapLoading GetInstance(){
		if (instance != null) {
			return instance;
		}
		GameObject app = GameObject.Find ("Canvas/Panel_Map_Hud_Loading");
		if (app == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		instance = app.AddComponent<PanelMapLoading>();
		return instance;
	}
	
	public override void Show(){
		gameObject.SetActive (true);
		BaseShow ();
		isShowing = true;
		transform.SetAsLastSibling();
	}
	
	public override void Hide(){
		base.Hide ();
		Loading.GetInstance ().Hide ();
		isShowing = false;
	}
}
