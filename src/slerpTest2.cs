/*
 * Loops an object along an arc from sunrise to sunset and restarts once the journey fraction
 * passes 1.
 */
using UnityEngine;

public class SlerpTest2 : MonoBehaviour
{

	public Transform sunrise;
	public Transform sunset;
	private static readonly float MAX_DISTANCE = 8F;
	private float startTime;
	public float minCurvature = 3F;
	public float maxCurvature = 0.1F;
	private static int count = 0;

	protected void Update()
	{
		float distance = Vector3.Distance( sunrise.position, sunset.position );
		float journeyTime = distance * LevelData.SUPERCANDY_DISTANCE_DELAY_FACTOR;
		// Mathf.Lerp clamps its fraction, so a gap of 8 or more units uses maxCurvature and a zero
		// gap uses minCurvature.
		float curvature = Mathf.Lerp( minCurvature, maxCurvature, distance / MAX_DISTANCE );

		Vector3 center = ( sunrise.position + sunset.position ) * 0.5F;

		Vector3 axis = sunset.position.y != sunrise.position.y ? Vector3.left : Vector3.up;
		// The static count changes with each restart, so successive trips bow to opposite sides.
		if ( count % 2 == 0 )
		{
			axis *= -1F;
		}
		center -= axis * curvature;

		Vector3 riseRelCenter = sunrise.position - center;
		Vector3 setRelCenter = sunset.position - center;


		float fracComplete = ( Time.time - startTime ) / journeyTime;
		transform.position = Vector3.Slerp( riseRelCenter, setRelCenter, fracComplete );
		transform.position += center;

		if ( fracComplete > 1 )
		{
			startTime = Time.time;
			count++;
		}
	}
}
