/*
 * Component Menu calls on show (BringIn) and hide (Dismiss).
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel : MonoBehaviour {
    public void BringIn() {
    }

    public void Dismiss() {
    }
}
