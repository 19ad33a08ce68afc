using UnityEngine;
using System.Collections;

/// <summary>
/// Full screen loading panel shown while scenes change; DoShow returns once the screen is
/// covered and DoHide once it is uncovered again.
/// </summary>
public class Loading : LoadingScreen<Loading> {
	public IEnumerator DoHide() {
		Hide();
		yield return new WaitForSeconds(transitionTime);
	}
}
