using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Pooled effect that flies a particle trail and sprite along an arc from its start position to a
/// goal cell, then returns itself to the pool.
/// </summary>
public class SuperCandyEffect : Poolable
{
    public Action onComplete;
    private static int count = 0;
    new void Awake()
    {
        // Takes the first ParticleSystem and first SpriteRenderer among the direct children unless
        // they are already set.
        foreach (Transform child in transform)
        {
            if (pSystem == null)
            {
                pSystem = child.GetComponent<ParticleSystem>();
            }
            if (sprite == null)
            {
                sprite = child.GetComponent<SpriteRenderer>();
            }
        }
        BaseAwake();
    }

    static readonly float minCurvature = 9F;
    static readonly float maxCurvature = 0.1F;
    static readonly float MAX_DISTANCE = 9F;

    public ParticleSystem pSystem;
    public SpriteRenderer sprite;
    public void Go(CellDescriptor goal, Vector3 position)
    {
        transform.position = position;
        gameObject.SetActive(true);
        StartCoroutine(Walk(goal));
    }

    private IEnumerator Walk(CellDescriptor goal)
    {
        if (goal != null)
        {
            // The shared static count alternates the bow side between all effects launched in
            // turn; each effect keeps the side it was given at launch.
            int turn = ++count;
            var emission = pSystem.emission;
            emission.enabled = true;
            if (sprite != null)
            {
                sprite.enabled = true;
            }
            float startTime = Time.time;
            Transform sunset = goal.transform;
            Vector3 sunrisePosition = transform.position;
            float distance = Vector3.Distance( sunrisePosition, sunset.position );
            float journeyTime = distance * LevelData.SUPERCANDY_DISTANCE_DELAY_FACTOR;
            // Unlike the test, distance 0 gives 0.1 and distance 9 or more gives 9, so longer
            // trips bow out more.
            float curvature = Mathf.Lerp( maxCurvature, minCurvature, distance / MAX_DISTANCE );

            while ( Time.time - startTime <= journeyTime )
            {
                // Spherical linear interpolation works on relative positions from the center of an arc - figure out the center by averaging our endpoints.
                // But the center shouldn't be exactly in the average, it should be shifted a bit
                Vector3 center = ( sunrisePosition + sunset.position ) * 0.5F;

                // Reading the goal's position each frame lets the arc follow a goal that moves
                // during the flight.
                Vector3 axis = sunset.position.y != sunrisePosition.y ? Vector3.left : Vector3.up;
                if ( turn % 2 == 0 )
                {
                    axis *= -1F;
                }
                center -= axis * curvature;

                Vector3 riseRelCenter = sunrisePosition - center;
                Vector3 setRelCenter = sunset.position - center;

                // Interpolate between the two positions with respect to the specified fraction of the journey completed
                float fracComplete = ( Time.time - startTime ) / journeyTime;
                transform.position = Vector3.Slerp( riseRelCenter, setRelCenter, fracComplete );
                transform.position += center;

                yield return true;
            }

            if (sprite != null)
            {
               sprite.enabled = false;
            }
            // Emission is turned off rather than the object, so particles already spawned can fade
            // out during the wait below.
            emission.enabled = false;


            // onComplete runs before the 3 second wait, so whoever waits on it is released when
            // the trail lands, not when the object goes back to the pool.
            if (onComplete != null)
                onComplete();

            goal.Flicker();
            yield return new WaitForSeconds(3);

        }

        // A null goal goes straight here, and onComplete is then never called.
        BaseDie();
        yield return true;
    }

}
