using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Create button.
/// </summary>
public class CreateButton : MonoBehaviour {
	
	/// <summary>
	/// The prefab.
	/// </summary>
	public GameObject prefab;
	
	/// <summary>
	/// The target.
	/// </summary>
	public Transform target;
	
	/// <summary>
	/// The scroll.
	/// </summary>
	public ScrollRect scroll;
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		
		// Test helper: pressing P adds a prefab instance under the target.
		if (Input.GetKeyDown(KeyCode.P)) {
			Create ();
		}
		
	}
	
	/// <summary>
	/// Create this instance.
	/// </summary>
	public void Create() {
		
		GameObject newObject = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		newObject.transform.SetParent(target, false);
		
		// The wait gives the layout a moment to include the new child before the scroll view is
		// reset to its left edge.
		StartCoroutine(Reposition());
		
	}
	
	/// <summary>
	/// Reposition this instance.
	/// </summary>
	public IEnumerator Reposition() {
		// About 0.05 seconds, so the position is set after the layout has rebuilt rather than in
		// the same frame.
		yield return new WaitForSeconds(0.05f);
		scroll.horizontalNormalizedPosition = 0;
	}
	
}
