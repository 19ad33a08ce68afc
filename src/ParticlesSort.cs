/*
 * Puts this object's particle renderer on the Effects sorting layer at start.
 */
using UnityEngine;

public class ParticlesSort : MonoBehaviour
{
    void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = "Effects";
    }
}
