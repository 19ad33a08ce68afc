using UnityEngine;

/// <summary>
/// Do you like popup.
/// </summary>
public class DoYouLikePopup : Menu {
	
	/// <summary>
	/// The instance.
	/// </summary>
	private static DoYouLikePopup instance;
		
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	public static DoYouLikePopup GetInstance() {
		
		if (instance == null) {
			instance = MakeInstance();
		}
		
		return instance;
		
	}
	
	/// <summary>
	/// Makes the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	private static DoYouLikePopup MakeInstance() {
		
		GameObject menuObject = GameObject.Find("Popup_DoYouLike");
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return menuObject.AddComponent<DoYouLikePopup>();
		
	}
	
	/// <summary>
	/// Show this instance.
	/// </summary>
	public override void Show() {
		
		// Offline, the prompt is skipped for the no-internet popup, as both answers lead to online
		// actions.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Hide();
			PopupNoInternet.GetInstance().Show();
			return;
		}
		
		gameObject.SetActive (true);
		isPopup = true;
		
		base.Show ();
		
	}
	
	/// <summary>
	/// Raises the button yes event.
	/// </summary>
	public void Button_YesClick() {
		
		// Yes leads to the rating popup and No to the contact popup; each closes this one first.
		Hide();
		RateUsPopup.GetInstance().Show();
		
	}
	
	/// <summary>
	/// Raises the button no event.
	/// </summary>
	public void Button_NoClick() {
		
		Hide();
		DoYouLikeNoPopup.GetInstance().Show();
		
	}
	
	/// <summary>
	/// Raises the button x event.
	/// </summary>
	public void Button_XClick() {
		// Closing gives no follow-up, unlike the Yes and No buttons.
		Hide();
	}
	
	/// <summary>
	/// Raises the back event.
	/// </summary>
	override protected void OnBack() {
		Button_XClick();
	}
	
}
