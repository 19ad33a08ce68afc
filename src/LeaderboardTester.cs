/*
 * Pressing P adds an active copy of the prefab under target, the template being switched on only
 * while copied, and 0.05 seconds later scrolls the view back to its left end.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LeaderboardTester : MonoBehaviour {
	public GameObject prefab;
	public Transform target;
	public ScrollRect scroll;

	void Update () {
		if( Input.GetKeyDown(KeyCode.P) ) {
			Create();
		}
	}

	public void Create() {
		prefab.SetActive(true);
		var go = Instantiate(prefab,Vector3.zero,Quaternion.identity) as GameObject;
		prefab.SetActive(false);
		go.transform.SetParent(target,false);
		StartCoroutine(Reposition());
	}

	public IEnumerator Reposition() {
		// Need to add a delay
		yield return new WaitForSeconds(0.05f);
		scroll.horizontalNormalizedPosition = 0;
	}
}
