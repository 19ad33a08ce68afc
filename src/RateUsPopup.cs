/*
 * Rate prompt found by name and cached on first GetInstance.
 */
using UnityEngine;

public class RateUsPopup : Menu
{
	static RateUsPopup instance = null;

	public static RateUsPopup GetInstance(){
		if (instance == null) {
			instance = MakeInstance ();
		}
		return instance;
	}
	
	static RateUsPopup MakeInstance(){
		GameObject app = GameObject.Find ("Popup_Rate");
		if (app == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return app.AddComponent<RateUsPopup>();
	}

	public override void Show(){
        gameObject.SetActive(true);
        isPopup = true;
		base.Show ();
	}

	public void Button_RateClick(){
		// Offline, the rate button swaps this popup for the no-internet popup; online, it hides
		// and hands off to RateUsManager.GoToReview. X and back only hide.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Hide();
			PopupNoInternet.GetInstance().Show();
			return;
		}
		Hide ();
		RateUsManager.GetInstance().GoToReview();
	}

	public void Button_XClick(){
		Hide ();
	}

	protected override void OnBack(){
		Button_XClick ();
	}
}
