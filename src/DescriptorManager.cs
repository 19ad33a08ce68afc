using UnityEngine;

/// <summary>
/// Hands out the idle animation slots of the pieces, so only a few pieces fidget at once and the
/// board never plays idles in a crowd.
/// </summary>
public class DescriptorManager : MonoBehaviour
{
    public static DescriptorManager instance;

    /// <summary>Pieces that may play an idle at the same time.</summary>
    public int maxIdles = 2;
    /// <summary>Shortest time in seconds between the starts of two idles.</summary>
    public float idleInterval = 0.5f;

    int idling;
    float lastStart = -100f;

    void Awake()
    {
        if (instance != null && instance != this) Debug.LogError("Singleton Violation DescriptorManager");
        instance = this;
    }

    /// <summary>True (and the slot taken) when a piece may start an idle now.</summary>
    public bool StartIdle()
    {
        if (idling >= maxIdles || Time.time - lastStart < idleInterval) return false;
        idling++;
        lastStart = Time.time;
        return true;
    }

    /// <summary>Gives back the slot of an idle that has finished.</summary>
    public void EndIdle()
    {
        if (idling > 0) idling--;
    }
}
