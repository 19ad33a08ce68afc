/*
 * Holds the on-screen movement data for one cell's piece: its speed, current and goal positions,
 * and two timing values. Cell keeps one per visual cell and relies on Clone and Equals.
 */
using UnityEngine;

public class CellVisual {
    public float speed = 0.0f;
    public Vector3 goalPosition;
    public Vector3 currentPosition;
    public float stopTime;
    public float postGoalDelay;

    public CellVisual()
    {
    }

    /// <summary>
    /// Copies field by field; Vector3 is a struct, so the copy's positions are independent.
    /// </summary>
    public CellVisual Clone()
    {
        CellVisual cellVisual = new CellVisual();
        cellVisual.speed = speed;
        cellVisual.goalPosition = goalPosition;
        cellVisual.currentPosition = currentPosition;
        cellVisual.stopTime = stopTime;
        cellVisual.postGoalDelay = postGoalDelay;
        return cellVisual;
    }

    /// <summary>
    /// Floats are compared exactly, while Vector3 inequality uses Unity's approximate comparison.
    /// </summary>
    public bool Equals(CellVisual cellVisual)
    {
        if (speed != cellVisual.speed)
        {
            return false;
        }
        
        if (goalPosition != cellVisual.goalPosition)
        {
            return false;
        }
        
        if (currentPosition != cellVisual.currentPosition)
        {
            return false;
        }
        
        if (stopTime != cellVisual.stopTime)
        {
            return false;
        }
        
        if (postGoalDelay != cellVisual.postGoalDelay)
        {
            return false;
        }

        return true;
    }
}
