/*
 * Destroys its object after timeBeforeDestroy seconds (3 by default).
 */
using UnityEngine;

public class ParticleDestoy : MonoBehaviour
{
    [SerializeField] private float timeBeforeDestroy = 3f;

    void Start()
    {
        Destroy(gameObject, timeBeforeDestroy);
    }
}
