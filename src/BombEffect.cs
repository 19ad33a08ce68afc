using UnityEngine;

/// <summary>
/// The blast of a bomb (or of the bomb booster): it faces the camera at the piece's place on the
/// board, plays for its lifetime, then goes back to its pool.
/// </summary>
public class BombEffect : Poolable
{
    public float lifetime = 0.8f;

    /// <param name="position">Board position (local to the Game object).</param>
    /// <param name="rotation">The camera's rotation, so the blast faces the player.</param>
    public void Go(Vector3 position, Quaternion rotation)
    {
        ShowOnBoard(position);
        transform.rotation = rotation;
        StartCoroutine(DieAfter(lifetime));
    }
}
