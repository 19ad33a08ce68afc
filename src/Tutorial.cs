/*
 * A tutorial overlay menu added at run time to a scene object found by name. Show activates it,
 * loading the mapper's default state only when it was inactive, parents it under the main Canvas
 * or TutorialCanvas, makes it first sibling and sets the static isShowing that Hide clears. Skip
 * and continue clicks run whichever callbacks the caller set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Tutorial : Menu {
	public Action onSkip;
	public Action onContinue;
	bool useUICanvas;
	public static bool isShowing = false;
	Transform tutorialCanvas;

	public static new Tutorial MakeInstance(string tutorial) {
		var go = GameObject.Find(tutorial);
		if( go == null ) {
			Debug.LogError("menu not found!");
			return null;
		}
		var tut = go.AddComponent<Tutorial>();

		return tut;
	}

	public void Show(bool useUICanvas) {
		this.useUICanvas = useUICanvas;
		if( !gameObject.activeSelf ) {
			gameObject.SetActive(true);
			mapper.LoadDefaultState();
		}
		base.Show();

		tutorialCanvas = GameObject.Find("TutorialCanvas").transform;
		if( useUICanvas ) {
			canvas = GameObject.Find("Canvas").transform;
			transform.SetParent(canvas,false);
		} else {
			transform.SetParent(tutorialCanvas,false);

		}
		transform.SetAsFirstSibling();
		isShowing = true;
	}

	public override void Hide() {
		base.Hide();
		isShowing = false;
	}

	public void HideDelay(float delay) {
		StartCoroutine(DelayAndHide(delay));
	}

	IEnumerator DelayAndHide(float delay) {
		yield return new WaitForSeconds(delay);
		Hide();
	}

	public void Button_SkipClick() {
		Debug.LogWarning("Skip tutorial");
		if( onSkip != null ) {
			onSkip();
		}
	}

	public void Button_ContinueClick() {
		// Unity's equality makes this true once the component is destroyed, so a late click does
		// nothing.
		if( this == null ) return;
		if( onContinue != null ) {
			onContinue();
		}
	}

	public bool InSwipeZoneViewport(Vector3 viewportPosition) {
		// some arbitrary rectangle will define swipe zone
		if( !mapper.images.ContainsKey("Frame") ) {
			return false;
		}
		var cam = Game.instance.tutorializer.tutorialCamera;
		if( useUICanvas ) {
			cam = HUD.instance.uiCam;
		}
		var rect = mapper.images["Frame"];
		var corners = new Vector3[4];
		rect.GetComponent<RectTransform>().GetWorldCorners(corners);

		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[2] is
		// the frame's top edge; points below it count as in the zone.
		return cam.WorldToViewportPoint(corners[2]).y > viewportPosition.y;
	}
}
