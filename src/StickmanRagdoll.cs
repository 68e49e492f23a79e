/*
 * Gives every child rigidbody one push in a single shared random direction, each with its own
 * random force from 300 up to 399, then destroys the whole object after four seconds.
 */
using UnityEngine;

public class StickmanRagdoll : MonoBehaviour
{
    private void Start()
    {
        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();

        int minForce = 300, maxForce = 400;
        float minMass = 2;
        // If all three random components come out 0, Normalize leaves a zero vector and no push is
        // applied.
        Vector3 direction = new Vector3(Random.Range(-100, 100), Random.Range(-100, 100), Random.Range(-100, 100));
        direction.Normalize();

        foreach (Rigidbody rig in rigidbodies)
        {
            rig.AddForce(direction * Random.Range(minForce, maxForce));
        }
        Destroy(gameObject, 4f);
    }
}
