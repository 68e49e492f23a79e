/*
 * A block that breaks in stages when hit by objects tagged Bullet. An ordinary bullet moves the
 * block from its first active stage to the next, and a hit on the last stage removes the block. A
 * bullet with BulletPower clears every stage in one hit. Each effective hit spawns a copy of the
 * particle system at the block's x and z and at the particle's own height.
 */
using UnityEngine;

public class NewBreakingBlock : MonoBehaviour 
{

    // Массив этапов деформации
    [SerializeField]
    private GameObject[] stages;

    [SerializeField]
    private ParticleSystem particle;

    [SerializeField]
    private BoxCollider col;
	void OnCollisionEnter (Collision coll)
	{

        if (coll.gameObject.tag == "Bullet")
        {
            if (coll.gameObject.GetComponent<BulletPower>() != null)
            {
                    for (int i = 0; i < stages.Length; i++)
                    {

                        stages[i].SetActive(false);

                    }
                    col.enabled = false;
                    Destroy(this.gameObject, 3f);
                    // The collision plane is set on the source system before Instantiate, so the
                    // spawned copy inherits it.
                    particle.collision.SetPlane(0, this.transform);

                    Instantiate(particle.gameObject,
                        new Vector3(transform.position.x, particle.transform.position.y, transform.position.z),
                        transform.rotation);
                
            }
            else
            {
                // With three stages and stage 0 active, the first hit shows stage 1 and the second
                // shows stage 2. The third hides it, disables the collider and destroys the block
                // after 3 s. If no stage is active, the hit does nothing.
                for (int i = 0; i < stages.Length; i++)
                {

                    if (stages[i].activeInHierarchy)
                    {

                        stages[i].SetActive(false);

                        if (i + 1 < stages.Length)
                        {
                            stages[i + 1].SetActive(true);
                        }
                        else
                        {
                            col.enabled = false;
                            Destroy(this.gameObject, 3f);
                        }
                        particle.collision.SetPlane(0, this.transform);

                        Instantiate(particle.gameObject,
                            new Vector3(transform.position.x, particle.transform.position.y, transform.position.z),
                            transform.rotation);
                        break;
                    }
                }
            }



            

        }
	}
}
