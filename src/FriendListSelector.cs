/*
 * Presents a friend list through a CheckListSelector, using fbid as each row's key and name as its
 * label. It forwards area, search field, selection and search calls to that selector and reports
 * the selected ids back. If none is assigned, the selector is added to this same GameObject, and
 * it is destroyed together with this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NBidi;
using UnityEngine.UI;

public class FriendListSelector : MonoBehaviour {
	public bool testMode;
	public CheckListSelector checkListSelector;

	public Dictionary<string, object> fbSelected;
	
	void Awake() {
		if (checkListSelector == null) {
			checkListSelector = gameObject.AddComponent<CheckListSelector>();
		}
		fbSelected = new Dictionary<string, object>();
	}
	
	public void LoadFriends(ArrayList friends) {
		checkListSelector.LoadArrayList(friends, "fbid", "name");
	}
	
	/// <summary>
	/// Orders Dictionary&lt;string, object&gt; rows by their name entries with culture-aware
	/// string.Compare; any other item type makes the cast throw.
	/// </summary>
	class SortNames: IComparer {
		int IComparer.Compare(System.Object objA, System.Object objB) 
		{ 
			Dictionary<string,object> a = (Dictionary<string,object>) objA;
			Dictionary<string,object> b = (Dictionary<string,object>) objB;
			
			return string.Compare((string)a["name"], (string)b["name"]);
		} 
	}
	
	void OnDestroy() {
		// The selector is destroyed even when it was assigned rather than added in Awake.
		Destroy(checkListSelector);
	}
	
	public void SetArea(RectTransform area) {
		checkListSelector.SetArea(area);
	}
	public void SetSearchArea(RectTransform area) {
		checkListSelector.SetSearchArea(area);
	}
	
	public void SetSearchField(InputField field) {
		checkListSelector.searchField = field;
	}
	
	public int GetSelectedCount() {
		// Reports zero rather than failing when the selector or its list is absent.
		if (checkListSelector == null || checkListSelector.selected == null) {
			return 0;
		}
		return checkListSelector.selected.Count;
	}
	
	public List<string> GetSelected() {
		if (checkListSelector == null) {
			return null;
		}
		// Returns the live selection list, not a copy, so later toggles show in it.
		return checkListSelector.selected;
	}
	
	public void ClearSelected() {
		checkListSelector.ClearSelected();
	}

	public void SelectGroup(List<string> fbids) {
		checkListSelector.SelectGroup(fbids);
	}
	
	public bool InGroupSelection() {
		return checkListSelector.groupSelection;  
	}

	public void ClearSearch() {
		checkListSelector.ClearSearch();
	}
}
