/*
 * Popup that follows the FB connection state kept by UserManager. While isShowing is set, Update
 * maps that state each frame to a four-value State, passes it to the Container animator and writes
 * a failure reason. HideDelay hides it after a delay, and only the latest pending delay takes
 * effect. The back key is ignored.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupFBConnect : Menu
{
	public static PopupFBConnect instance = null;
	public static bool isShowing = false;	
	private int serial = 0;
	public int stateHash = Animator.StringToHash("State");

	public static PopupFBConnect GetInstance(){

		if (instance != null) {
			return instance;
		}
		GameObject app = GameObject.Find ("Popup_FBConnect");
		if (app == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		instance = app.AddComponent<PopupFBConnect>();
		return instance;
	}

	public override void Show(){
        gameObject.SetActive(true);
        isPopup = true;
		StartCoroutine (DoShow ());
	}

	public override void Hide(){
		base.Hide ();
	}

	/// <summary>
	/// Canceled, Failed and NoInternet all collapse to Failed, and any state not listed falls back
	/// to Disconnected.
	/// </summary>
	private State GetState(){
		switch (UserManager.instance.GetFBState ()) {
			case UserManager.FBConnectionState.Canceled:
				return State.Failed;
			case UserManager.FBConnectionState.Connected:
				return State.Connected;
			case UserManager.FBConnectionState.Connecting:
				return State.Connecting;
			case UserManager.FBConnectionState.Disconnected:
				return State.Disconnected;
			case UserManager.FBConnectionState.Failed:
				return State.Failed;
			case UserManager.FBConnectionState.NoInternet:
				return State.Failed;
		}
		return State.Disconnected;
	}

	/// <summary>
	/// These integers are the values the Container animator's State parameter receives.
	/// </summary>
	private enum State{
		Disconnected = 1,
		Connected = 2,
		Connecting = 3,
		Failed = 4
	}

	public IEnumerator DoShow(){
		BaseShow ();
		isShowing = true;
		yield return true;
	}
	void Update(){
		if (isShowing) {
			// While connected but before the UserManager sequence is over, the animator keeps its
			// previous state.
			if(GetState() == State.Connected && !UserManager.instance.sequenceOver){
				return;
			}
			mapper.animators ["Container"].SetInteger (stateHash, (int)GetState ());
			switch (UserManager.instance.GetFBState ()) {
			case UserManager.FBConnectionState.NoInternet:
				mapper.texts ["Text_DescriptionFailed"].text = "No Internet Connection";
				break;
			case UserManager.FBConnectionState.Failed:
				mapper.texts ["Text_DescriptionFailed"].text = "Failed to connect to facebook";
				break;
			case UserManager.FBConnectionState.Canceled:
				mapper.texts ["Text_DescriptionFailed"].text = "Login canceled";
				break;
			default:
				break;
			}
		}
		// Runs every frame even when the popup is not showing, keeping it last among its siblings.
		transform.SetAsLastSibling ();
	}

	public void HideDelay(float delay){
		StartCoroutine (DelayAndHide (delay));
	}

	IEnumerator DelayAndHide(float delay){
		// Each call bumps serial, and after the wait only the coroutine holding the latest number
		// hides, so a second HideDelay replaces the first. isShowing stays true for 0.2 s after
		// Hide, so Update keeps running during that time.
		int ser = ++serial;
		yield return new WaitForSeconds (delay);
		if (ser != serial) {
			yield break;
		}
		Hide ();
		yield return new WaitForSeconds (0.2f);
		isShowing = false;
	}

	
	public void Button_OKDisconnectedClick(){
		Button_OKClick ();
	}
	
	public void Button_OKFailedClick(){
		Button_OKClick ();
	}
	
	public void Button_OKConnectedClick(){
		Button_OKClick ();
	}

	public void Button_OKClick(){
		Hide ();
	}

	protected override void OnBack(){
		if(ServerData.debugLog){
			Debug.Log ("Ignoe Back on FB");
		}
	}
}
