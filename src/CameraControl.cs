/*
 * Rotates this camera about its local Z axis, either as a timed eased turn toward the angle of a
 * stored direction or as a small live tilt that follows input. Start waits until Game.instance and
 * its board exist, then records the resting rotation. RotateTo runs a turn and stores its result
 * as the new rest. RotateFeedback tilts around that rest. A shared serial counter lets the newest
 * call cancel any turn still running, and onRotate fires on every rotation change.
 */
using UnityEngine;
using System.Collections;
using System;

public class CameraControl : MonoBehaviour {

    public Camera cam;
    public Camera topCam;
    public Camera tutorialCam;

    public AnimationCurve curve;

    public static CameraControl instance;

    public static Action onRotate;

    /// <summary>
    /// Only its sign is read: a negative value makes RotateToDo turn the other way.
    /// </summary>
    private int rotationAngle;
    /// <summary>
    /// Bumped by each turn and each feedback call, so a running RotateToDo can see it was
    /// superseded.
    /// </summary>
    private int serial;

    public Vector3 dir;

    /// <summary>
    /// Rest rotation that RotateFeedback tilts away from, updated when a turn completes.
    /// </summary>
    private Quaternion baseRotation;

    public IEnumerator Start () {
        instance = this;

        while(Game.instance == null){
            yield return true;
        }

        while(Game.instance.board == null){
            yield return true;
        }

        dir = Vector3.down;

        baseRotation = transform.localRotation;
    }

    public void RotateTo(int angle, Vector3 direction){
        dir = direction;
        rotationAngle = angle;
        StartCoroutine(RotateToDo());
    }

    /// <summary>
    /// The target is the angle property (from dir) about Z, e.g. dir = Vector3.left gives 180
    /// degrees. The sweep covers the unsigned angle between start and target, negated when
    /// rotationAngle is negative, and is eased with SmoothStep over LevelData.ROTATE_TIME.
    /// </summary>
    private IEnumerator RotateToDo(){
        int ser = ++serial;

        Quaternion startRotation = transform.localRotation;
        Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);

        float startTime = Time.time;
        float duration = LevelData.ROTATE_TIME;

        float endAngle = Quaternion.Angle(startRotation, rotation);

        if(rotationAngle < 0){
            endAngle *= -1;
        }

        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        while(Time.time - startTime < duration){
            float ang = MathfxUV.SmoothStep((Time.time-startTime)/duration, 0F, 1F) * endAngle;
            transform.localRotation = startRotation * Quaternion.AngleAxis(ang, Vector3.forward);
            if(onRotate != null){
                onRotate();
            }
            yield return wait;
            // A newer RotateTo or RotateFeedback changed serial during the wait, so this turn
            // stops without snapping or updating baseRotation.
            if(ser != serial){
                yield break;
            }
        }

        // Snaps exactly onto the target, removing leftover error from the last eased frame, and
        // makes it the new rest.
        transform.localRotation = rotation;
        transform.localRotation = baseRotation = rotation;
    }

    public void RotateFeedback(float value, Vector3 direction){
        // Cancels any running RotateToDo so the two do not fight over the rotation.
        serial++;

        float ang = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        Quaternion q = Quaternion.AngleAxis(ang, Vector3.forward);

        // Quaternion.Lerp clamps its factor, and |value| * 0.5 means full input (1 or -1) tilts
        // only halfway from the rest toward the direction's angle.
        Quaternion rotation = Quaternion.Lerp(baseRotation, q, Mathf.Abs(value)*0.5F);

        // Eases toward that tilt instead of jumping, e.g. at 60 fps the factor is 30 / 60 = 0.5
        // per frame.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, rotation, 30F * Time.deltaTime) ;
        if(onRotate != null){
            onRotate();
        }
    }

    /// <summary>
    /// Degrees of dir in the XY plane, e.g. the default Vector3.down gives -90.
    /// </summary>
    public float angle
	{
		get {
            return Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		}
    }
}
