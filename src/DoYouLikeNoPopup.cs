using UnityEngine;

/// <summary>
/// Do you like no popup.
/// </summary>
public class DoYouLikeNoPopup : Menu {
	
	/// <summary>
	/// The instance.
	/// </summary>
	private static DoYouLikeNoPopup instance;
		
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	public static DoYouLikeNoPopup GetInstance() {
		
		if (instance == null) {
			instance = MakeInstance();
		}
		
		return instance;
		
	}
	
	/// <summary>
	/// Makes the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	private static DoYouLikeNoPopup MakeInstance() {
		
		GameObject menuObject = GameObject.Find("Popup_DoYouLike_No");
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return menuObject.AddComponent<DoYouLikeNoPopup>();
		
	}
	
	/// <summary>
	/// Show this instance.
	/// </summary>
	public override void Show() {
		
		// Offline, this popup stays hidden and the no-internet popup appears instead, since the
		// contact option needs a connection.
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
	/// Raises the button contact event.
	/// </summary>
	public void Button_ContactClick() {
		
		// Hidden first so the popup is gone when the contact flow takes over.
		Hide();
		UVUtil.ContactUs();
		
	}
	
	/// <summary>
	/// Raises the button x event.
	/// </summary>
	public void Button_XClick() {
		Hide();
	}
	
	/// <summary>
	/// Raises the back event.
	/// </summary>
	override protected void OnBack() {
		Button_XClick();
	}
	
}
