/*
 * Lays out a 10 by 10 grid of prefab copies at integer positions. Each frame it moves every copy
 * to its rest position plus the ripple offset that rippler reports there, which makes the ripples
 * visible.
 */
using UnityEngine;

public class RippleTester : MonoBehaviour
{
    public GameObject prefab;
    public RippleEffect rippler;
    private Transform[,] trans;
    private void Start()
    {
        trans = new Transform[10, 10];
        for (int i = 0; i < 10; i++ )
            for (int j = 0; j < 10; j++ )
            {
                var clone = Instantiate(prefab, new Vector3(i, j, 0), Quaternion.identity) as GameObject;
                trans[i, j] = clone.transform;
            }
    }

    private void Update()
    {
        for (int i = 0; i < 10; i++)
            for (int j = 0; j < 10; j++)
            {
                trans[i, j].position = new Vector3(i, j, 0) + rippler.GetOffset(new Vector3(i, j, 0));
                }
    }

}
