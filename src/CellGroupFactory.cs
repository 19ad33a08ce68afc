/*
 * Creates an object named CellGroup, attaches a CellGroup component and fills it from the given
 * descriptor.
 */
using UnityEngine;

public class CellGroupFactory
{
    public CellGroup CreateGroup (CellDescriptor descriptor)
    {
        var go = new GameObject ("CellGroup");
        var cellGroup = go.AddComponent<CellGroup > ();
        cellGroup.AddGroup (descriptor);
        Debug.Log ("Create Group");
        return cellGroup;
    }
}
