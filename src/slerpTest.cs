/*
 * Moves this object along Vector3.Slerp between two fixed points, driven by an on-screen vertical
 * slider from 0 to 1.
 */
using UnityEngine;

public class SlerpTest : MonoBehaviour
{
	Vector3 startPos = new Vector3( -2, 0, 0 );
	Vector3 endPos = new Vector3( 2, -3, 0 );
	float sliderValue;
	
	void Start()
	{
		transform.position = startPos;
	}
	
	void Update()
	{
		transform.position = Vector3.Slerp( startPos, endPos, sliderValue );
	}
	
	void OnGUI()
	{
		sliderValue = GUI.VerticalSlider( new Rect( 25, 25, 50, 250 ), sliderValue, 0.0F, 1.0F );
	}
}
