/*
 * Plain serialized data: button and avatar positions plus a level range.
 */
using UnityEngine;

public class WorldInfo : MonoBehaviour {
    public Vector3[] buttonPositions;
    public Vector3[] avatarPositions;

    public int fromLevel;
    public int toLevel;
}
