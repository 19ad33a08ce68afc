/*
 * Counters Time.timeScale once at Start by setting each particle system's playback speed to its
 * inverse.
 */
using UnityEngine;

public class SpeedFix : MonoBehaviour {

	public ParticleSystem[] particleSystems;

    void Start()
	{

        for (int i = 0; i < particleSystems.Length; i++)
        {
			particleSystems[i].playbackSpeed = 1.0f / Time.timeScale;
        }
	}

}
