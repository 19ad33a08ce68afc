using UnityEngine;
using System.Collections;

/// <summary>
/// Full screen loading panel on the GUI view Panel_&lt;T&gt;. Each kind keeps its own instance and
/// isShowing flag, so HUD and the menus that wait on Loading.isShowing do not wait on LoadingLevel.
/// </summary>
public class LoadingScreen<T> : Menu where T : LoadingScreen<T> {
	public static T instance;
	public static bool isShowing = false;

	/// <summary>
	/// Length of the cover and uncover animations.
	/// </summary>
	public static readonly float transitionTime = 0.5f;

	public static T GetInstance() {
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static T MakeInstance() {
		GameObject go = GUILoader.FindView("Panel_" + typeof(T).Name);
		if (go == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		T loading = go.AddComponent<T>();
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
}
