/*
 * Destroys its own game object after time seconds once started, and again whenever Kill is called.
 */
using UnityEngine;
using System.Collections;

public class Destroyer : MonoBehaviour {

	public float time = 3;

	void Start()
	{
		Kill(time);
	}

	public void Kill(float time)
	{
		StartCoroutine(DoKill(time));
	}

	IEnumerator DoKill(float time)
	{
		yield return new WaitForSeconds(time);
		if (this != null)
		{
			Destroy(gameObject);
		}
	}
}
