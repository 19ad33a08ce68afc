/*
 * Slides the object along x toward a target over 0.1 seconds: GoTo records the start, the goal and
 * the wall-clock start time, and Update lerps until the position equals the goal. Without Init,
 * the goal stays at the zero vector and the first Update snaps the object there.
 */
using System;
using UnityEngine;


public class LiveHolder : MonoBehaviour
{
    private Vector3 goalPosition;
    private DateTime startTime;
    private Vector3 startPosition;
    private float duration = 0.1f;

    public void GoTo(float x)
    {
        if (goalPosition.x == x) return;
        startPosition = transform.position;
        goalPosition = new Vector3(x, transform.position.y, transform.position.z);
        startTime = DateTime.Now;
    }

    public void Init()
    {
        goalPosition = transform.position;
    }

    void Update()
    {
        if (goalPosition != transform.position)
        {
            // Elapsed time over 0.1 s: 0.05 s gives 0.5, halfway; Lerp clamps past 1, so the
            // object lands exactly on the goal.
            var gap = (float)((DateTime.Now - startTime).TotalSeconds / duration);
            transform.position = Vector3.Lerp(startPosition, goalPosition, gap);
        }
    }
}
