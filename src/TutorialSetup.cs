/*
 * Holds a level's tutorial steps; UnloadLevel unloads each in array order.
 */
using UnityEngine;

public class TutorialSetup : MonoBehaviour {
	[HideInInspector]
	public int initialStep;
	public TutorialStep[] steps;

	public void UnloadLevel() {
		foreach( var step in steps ) {
			step.Unload();
		}
	}
}
