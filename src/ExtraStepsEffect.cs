/*
 * Flies a one-shot effect from its own position to a goal cell along a curved arc, then triggers
 * an explosion and destroys itself. Go starts the Walk coroutine, which times the flight so it
 * ends near the cell's action delay and sets the bend of the arc from the distance. Each frame the
 * effect moves around a centre pushed sideways from the midpoint.
 */
using System;
using System.Collections;
using UnityEngine;

public class ExtraStepsEffect : MonoBehaviour {
    public Action onComplete;
    public ParticleSystem pSystem;
    public SpriteRenderer sprite;

    private static readonly int EXPLODE_HASH = Animator.StringToHash("explode");
    private static readonly int START_HASH = Animator.StringToHash("start");

    private static readonly float minCurvature = 9.0f;
    private static readonly float maxCurvature = 0.1f;
    private static readonly float EFFECT_TIME = 0.5f;
    private static readonly float MAX_DISTANCE = 9.0f;
    private Animator anim;


    private void Awake() {
        anim = GetComponent<Animator>();
    }

    public void Go(CellDescriptor goal) {
        StartCoroutine(Walk(goal));
    }

    private IEnumerator Walk(CellDescriptor goal) {
        if (goal != null) {
            // Example: an actionDelay of 1.2 gives a 0.7 s wait. A delay of 0.5 or less starts the
            // flight at once.
            float waitTime = goal.actionDelay - EFFECT_TIME;
            if (waitTime > 0) {
                yield return new WaitForSeconds(waitTime);
            }

            float startTime = Time.time;
            anim.SetTrigger(START_HASH);

            var sunset = goal.transform;
            Vector3 sunrisePosition = transform.position;
            var distance = Vector3.Distance(sunrisePosition, sunset.position);
            float journeyTime = 0.4f; // The time the effect travels

            // Mathf.Lerp clamps t, so a distance of 0 gives 0.1 and a distance of 9 or more gives
            // 9. A distance of 4.5 gives about 4.55.
            float curvature = Mathf.Lerp(maxCurvature, minCurvature, distance / MAX_DISTANCE);

            transform.position = sunrisePosition;
            AudioManager.instance.Play(SoundEvent.BadabingMovesAdvance,
                Game.instance.board.state.goal.stepsLeft * 0.25f);

            while (Time.time - startTime <= journeyTime) {
                // The target is read each frame, so the arc follows a cell that moves.
                Vector3 sunsetPosition = sunset.position;
                Vector3 center = (sunrisePosition + sunsetPosition) * 0.5f;
                // The centre shifts along x when the heights differ and along y otherwise. The
                // direction flips under right or down gravity.
                Vector3 axis = (sunrisePosition.y != sunsetPosition.y) ? Vector3.left : Vector3.up;

                if (Game.instance.board.state.gravity == Int3.right || Game.instance.board.state.gravity == Int3.down) {
                    axis *= -1;
                }

                center -= axis * curvature;
                Vector3 riseRelCenter = sunrisePosition - center;
                Vector3 setRelCenter = sunsetPosition - center;

                float fracComplete = (Time.time - startTime) / journeyTime;
                // Slerping the offsets from the centre traces the arc, and adding the centre back
                // gives the world position.
                transform.position = Vector3.Slerp(riseRelCenter, setRelCenter, fracComplete);
                transform.position += center;
                yield return true;
            }

            anim.SetTrigger(EXPLODE_HASH);

            AudioManager.instance.Play(SoundEvent.CreateSpecialInBadabing,
                Game.instance.board.state.goal.stepsLeft * 0.25f);

            if (onComplete != null) {
                onComplete();
            }
            yield return new WaitForSeconds(3f);
        }

        // A null goal skips the effect, and the object is removed at once.
        Destroy(gameObject);
        yield return true;
    }
}
