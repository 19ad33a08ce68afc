using UnityEngine;
using System.Collections;

/// <summary>
/// Loading screen shown before the first levels while the level scene loads behind it;
/// LevelAsyncLoader hides it once the level is in.
/// </summary>
public class LoadingLevel : Menu {
	public static LoadingLevel instance;
	public static bool isShowing = false;

	/// <summary>
	/// Length of the cover animation.
	/// </summary>
	public static readonly float transitionTime = 0.5f;

	public static LoadingLevel GetInstance() {
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static LoadingLevel MakeInstance() {
		GameObject go = GUILoader.FindView("Panel_LoadingLevel");
		if (go == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		LoadingLevel loading = go.AddComponent<LoadingLevel>();
		loading.ignoreAndroidBack = true;
		return loading;
	}

	public override void Show() {
		gameObject.SetActive(true);
		isShowing = true;
		base.Show();
		transform.SetAsLastSibling();
	}

	public override void Hide() {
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
