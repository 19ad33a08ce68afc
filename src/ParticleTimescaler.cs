/*
 * Sets playback speed to 1 / Time.timeScale at Awake, offsetting the global time scale.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleTimescaler : MonoBehaviour {

	private ParticleSystem pSystem;

	public void Awake () {
		pSystem = gameObject.GetComponent<ParticleSystem>();
		pSystem.playbackSpeed = 1 / Time.timeScale;
	}

}
