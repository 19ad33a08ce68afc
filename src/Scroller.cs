/*
 * Builds numberOfItems button copies of itemGO, each shifted by offset times its index, and
 * reports clicks through onClick with that index.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Scroller : MonoBehaviour
{
	public Action<int> onClick;
	public Vector3 offset;
	public GameObject itemGO;

	public int numberOfItems;

	public void CreateItems(){
		Vector3 pos = itemGO.transform.localPosition;
		Vector3 sca = itemGO.transform.localScale;

		for (int i = 0; i < numberOfItems; ++i) {
			GameObject go = (GameObject)Instantiate(itemGO, pos + offset * (float)i, Quaternion.identity);
			go.transform.SetParent(gameObject.transform, false);
			go.transform.localScale = sca;
			Button butt = go.GetComponent<Button> ();
			// A copy made for each iteration; without it, the lambda would capture the shared loop
			// variable and report numberOfItems for every button.
			int cachedIndex = i;
			butt.onClick.AddListener(()=>{
				OnButton(cachedIndex);
			});			
		}
	}

	public void OnButton(int id){
		if (onClick != null) {
			onClick (id);
		}
	}
}
