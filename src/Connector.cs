using UnityEngine;

/// <summary>
/// The link drawn between two connected pieces. It hangs on the piece whose left (horizontal) or
/// upper (vertical) neighbour it joins, halfway between the two, and moves with the piece until it
/// dies with the connection.
/// </summary>
public class Connector : MonoBehaviour
{
    public enum Orientation { Horizontal, Vertical }

    public CellDescriptor descriptor;
    public Orientation orientation;

    public void SetupConnector(CellDescriptor descriptor, Orientation orientation)
    {
        this.descriptor = descriptor;
        this.orientation = orientation;
        transform.SetParent(descriptor.transform, false);
        if (orientation == Orientation.Horizontal)
        {
            transform.localPosition = new Vector3(-0.5f, 0f, 0.1f);
            transform.localRotation = Quaternion.identity;
        }
        else
        {
            transform.localPosition = new Vector3(0f, 0.5f, 0.1f);
            transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        }
        // Drawn just under the piece it hangs on.
        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        if (sprite != null && descriptor.spriteRenderer != null) sprite.sortingOrder = descriptor.spriteRenderer.sortingOrder - 1;
    }

    public void Die()
    {
        if (descriptor != null && descriptor.connector == this) descriptor.connector = null;
        descriptor = null;
        Destroy(gameObject);
    }
}
