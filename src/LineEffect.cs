using UnityEngine;

/// <summary>
/// The flash along a row or column when a striped piece goes off: it shows in the piece's colour
/// at the piece's place on the board, plays for its lifetime, then goes back to its pool.
/// </summary>
public class LineEffect : Poolable
{
    static readonly int colorHash = Animator.StringToHash("color");

    /// <summary>Along a column when set, along a row otherwise.</summary>
    public bool vertical;
    public float lifetime = 0.6f;

    /// <param name="position">Board position (local to the Game object).</param>
    public void Go(Colors color, Vector3 position)
    {
        ShowOnBoard(position);
        transform.localRotation = Quaternion.Euler(0f, 0f, vertical ? 90f : 0f);
        Animator anim = GetComponent<Animator>();
        if (anim != null) anim.SetInteger(colorHash, (int)color);
        StartCoroutine(DieAfter(lifetime));
    }
}
