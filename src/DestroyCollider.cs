/*
 * Destroys any object whose collider enters this object's trigger.
 */
using UnityEngine;

public class DestroyCollider : MonoBehaviour 
{
	void OnTriggerEnter(Collider col)
	{
        Destroy(col.gameObject);
    }
}
