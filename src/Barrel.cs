/*
 * Explodes when hit by an object tagged Bullet or when notified of an explosion. It spawns
 * explosionPrefab at its own position and destroys itself.
 */
using UnityEngine;

public class Barrel : MonoBehaviour, ExplosionListener
{
    public GameObject explosionPrefab;

	// Use this for initialization
	void Start ()
    {
	}
    private void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.tag == "Bullet")
        {
            Boom();
        }
    }

    public void ExplosionDamage(int damage)
    {
        Boom();
    }
    void Boom()
    {
        Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        Destroy(this.gameObject);
    }
}
