/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoardCounter : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
