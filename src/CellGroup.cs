/*
 * Gathers same-colored normal cells under one parent, rotates that parent from a captured base
 * rotation, and reports the turn in quarter steps. AddGroup must run first; Die detaches children
 * before destroying the parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class CellGroup : MonoBehaviour
{
    private List<CellDescriptor> descriptors;

    public void Die ()
    {
        // Children are copied first because reparenting them while enumerating the transform would
        // change the collection being iterated.
        List<Transform> childrenList = new List<Transform >();
        foreach (Transform child in transform )
        {
            childrenList.Add (child);
        }
        var children = childrenList.ToArray ();
        foreach (var child in children)
        {
            child.parent = null;
        }
        Destroy (gameObject);
    }

    public void AddGroup (CellDescriptor descriptor)
    {
        descriptors = new List<CellDescriptor> ();
        baseRotation = transform.localRotation;
        transform.position = descriptor.transform.position;
        // Scans every active descriptor in the scene, so the given descriptor joins too if normal.
        var all = GameObject.FindObjectsOfType<CellDescriptor > ();
        foreach (var desc in all)
        {
            if (desc.color != descriptor.color) {
                continue;
            }
            if (!Groupable (desc))
            {
                continue;
            }
            desc.transform.parent = transform;
            descriptors.Add (desc);
        }
    }

    private Quaternion baseRotation;

    private Vector3 rotation;
    public void Rotate (Vector3 rotation)
    {
        this.rotation = rotation;
        transform.eulerAngles = baseRotation * rotation;
    }
    
    bool Groupable (CellDescriptor desc)
    {
        switch (desc.blockType)
        {
        case BlockType.Normal:
            return true;
        default:
            return false ;
        }
    }

    public int RotationAmonut ()
    {
        // Example: base y 90 and current y 0 give 90/90 = 1, so 90.
        return Mathf.RoundToInt ((baseRotation.eulerAngles.y - transform.eulerAngles.y) / 90) * 90;
    }

    public int RotationAmonutExtreme ()
    {
        var difference = baseRotation.eulerAngles.y - transform.eulerAngles.y;
        // Example: a difference of 135 gives 180 when rotation.y is zero or negative, otherwise
        // 90.
        if (rotation.y <= 0)
        {
            return Mathf.CeilToInt (difference / 90) * 90;
        }else
        {
            return Mathf.FloorToInt (difference / 90) * 90;
        }
    }
}
