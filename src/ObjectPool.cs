/*
 * Keeps a fixed pool of 400 cell descriptors created offscreen under this object; layer 11 marks a
 * free descriptor and layer 0 one in use. Start waits for LevelData, fills the pool and sets
 * ready. GetDescriptor hands out free ones, and descriptors come back through their onDispose
 * event, either freed again or destroyed when they still have connections, leaving a slot that
 * Refill restores.
 */
using UnityEngine;
using System.Collections;

public class ObjectPool : MonoBehaviour
{
    public static ObjectPool instance;

    public int usedCount;
    int descriptorsCount = 400;
    public CellDescriptor[] descriptors;

    public bool ready;

    Vector3 offscreen = new Vector3(5000f, 5000f, 0f);


    public void Awake()
    {
        // A second instance logs an error and leaves the first one as instance.
        if (instance != null)
        {
            Debug.LogError("Singleton violation");
            return;
        }

        instance = this;
    }

	public IEnumerator Start ()
    {
        while (LevelData.instance == null) yield return true;
        // Runs once LevelData exists, since the prefabs come from it; callers should wait for
        // ready before asking for descriptors.
        descriptors = new CellDescriptor[descriptorsCount];

        for (int i = 0; i < descriptorsCount; i ++)
        {
            descriptors[i] = MakeDescriptor();
        }

        ready = true;
	}

    CellDescriptor MakeDescriptor()
    {
        GameObject g;
        // Devices dated after 2012 get the full cell prefab, older ones cellLow.
        if (UVUtil.DeviceYear() > 2012)
            g = (GameObject)Instantiate(LevelData.instance.cell, offscreen, Quaternion.identity);
        else
            g = (GameObject)Instantiate(LevelData.instance.cellLow, offscreen, Quaternion.identity);

        g.transform.parent = transform;
        g.layer = 11;

        CellDescriptor descriptor = g.GetComponent<CellDescriptor>();
        // Each descriptor's disposal is routed back into RecycleDescriptor.
        descriptor.onDispose += OnDisposeDescriptor;
        descriptor.InitInPool();

        return descriptor;
    }

    public void Refill() // Fills any empty slots so they don't have to be checked every frame.
    {
        Debug.Log("Refill!");
        for (int i = 0; i < descriptorsCount; i++)
        {
            if (descriptors[i] == null)
            {
                descriptors[i] = MakeDescriptor();
            }
        }
    }


    public CellDescriptor GetDescriptor()
    {
        // Scans from slot 0 for the first live descriptor on layer 11, skipping destroyed slots;
        // returns null when all 400 are in use or gone.
        for (int i = 0; i < descriptorsCount; i++)
        {
            if (descriptors[i] == null)
                continue;

            if (descriptors[i].gameObject.layer == 11)
            {
                descriptors[i].gameObject.layer = 0;
                usedCount ++;
                return descriptors[i];
            }
        }

        Debug.LogError("No free descriptors in pool - return null");
        return null;
    }

    public void RecycleDescriptor(Poolable poolable)
    {
        CellDescriptor descriptor = (CellDescriptor)poolable;

        // The piece is destroyed with its object. Its slot then compares equal to null and is
        // skipped by GetDescriptor until Refill replaces it.
        if (descriptor.connections != 0)
        {
            Destroy(descriptor.gameObject);
        }
        else
        {

            descriptor.gameObject.layer = 11;
        }

        // Decremented on both paths, so usedCount counts descriptors handed out and not yet
        // returned.
        usedCount--;
    }

    private void OnDisposeDescriptor(Poolable descriptor)
    {
        RecycleDescriptor(descriptor);
    }
}
