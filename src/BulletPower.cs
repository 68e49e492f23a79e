/*
 * Piercing bullet. It damages each tank it touches and resets its velocity after every contact, so
 * collisions do not deflect or slow it. Only Wall-tagged contacts use up countContactWithWalls.
 * When the count goes below zero, it shows the hit effect and is destroyed.
 */
using UnityEngine;

public class BulletPower : Bullet
{
    public BulletPower()
    {

    }
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Enemy" || collision.gameObject.tag == "Hero")
        {
            BaseTank baseTank = collision.gameObject.GetComponent<BaseTank>();
            baseTank.TakeDamage(damage, this);
            rigBody.velocity = currentVelocity;
        }
        else
        {
            if(collision.gameObject.tag == "Wall")
            {
                countContactWithWalls = countContactWithWalls - 1;
            }

            if (countContactWithWalls < 0)
            {
                AddEffectShotWall();
                Destroy(gameObject);
            }
            else
            {
                rigBody.velocity = currentVelocity;
            }
        }
    }
}
