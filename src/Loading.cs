using UnityEngine;
using System.Collections;

/// <summary>
/// Full screen loading panel shown while scenes change; DoShow returns once the screen is
/// covered and DoHide once it is uncovered again.
/// </summary>
public class Loading : Menu {
	private static Loading instance;
	public static bool isShowing = false;

	/// <summary>
	/// Length of the cover and uncover animations.
	/// </summary>
	public static readonly float transitionTime = 0.5f;

	public static Loading GetInstance() {
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static Loading MakeInstance() {
		GameObject go = GUILoader.FindView("Panel_Loading");
		if (go == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		Loading loading = go.AddComponent<Loading>();
		// The back button cannot close a loading screen.
		loading.ignoreAndroidBack = true;
		return loading;
	}

	public override void Show() {
		gameObject.SetActive(true);
		isShowing = true;
		base.Show();
		// Drawn over every other menu.
		transform.SetAsLastSibling();
	}

	public override void Hide() {
		// Hiding a screen that is not up would only replay its out animation.
		if (!isShowing) {
			return;
		}
		isShowing = false;
		base.Hide();
	}

	public IEnumerator DoShow() {
		Show();
		yield return new WaitForSeconds(transitionTime);
	}

	public IEnumerator DoHide() {
		Hide();
		yield return new WaitForSeconds(transitionTime);
	}
}
