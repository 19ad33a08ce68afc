/*
 * Passes the float given to ActivateEvent on to onEvent, doing nothing when no handler is set.
 */
using UnityEngine;
using System;

public class AnimEvent : MonoBehaviour {

    public Action<float> onEvent;

    public void ActivateEvent(float value){
        if(onEvent != null){
            onEvent(value);
        }
    }
}
