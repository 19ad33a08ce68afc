using System.Collections;
using UnityEngine;

/// <summary>
/// The "+3" that rises from an extra-steps piece when it is collected: it faces the camera, floats
/// up for its lifetime, then goes back to its pool.
/// </summary>
public class Plus3Effect : Poolable
{
    public float lifetime = 1f;
    /// <summary>Rise in board units over the lifetime.</summary>
    public float rise = 1f;

    /// <param name="position">Board position (local to the Game object).</param>
    /// <param name="rotation">The camera's rotation, so the text faces the player.</param>
    public void Go(Vector3 position, Quaternion rotation)
    {
        ShowOnBoard(position);
        transform.rotation = rotation;
        StartCoroutine(Float());
    }

    IEnumerator Float()
    {
        Vector3 start = transform.position;
        // Up on screen, whichever way the camera has turned.
        Vector3 up = transform.rotation * Vector3.up;
        float startTime = Time.time;
        while (Time.time - startTime < lifetime)
        {
            transform.position = start + up * (rise * (Time.time - startTime) / lifetime);
            yield return null;
        }
        BaseDie();
    }
}
