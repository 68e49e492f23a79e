/*
 * Physical bullet that keeps its launch speed, can be sped up briefly to catch up on a synced
 * distance, and bounces off walls a limited number of times. Start launches it along its local
 * right axis. Update stores that speed on the first frame it is moving and restores it if physics
 * slows the bullet too much. On collision, a tank takes damage, a barrel absorbs the bullet, and
 * anything else is treated as a wall bounce.
 */
using System.Collections;
using UnityEngine;

public class BulletPVP : BaseBulletPVP
{
    public float speed = 6f;
    protected Rigidbody rigBody;
    protected Vector3 currentVelocity;
    /// <summary>
    /// Number of bounces left; the bullet is destroyed when this goes below 0, so the default of 1
    /// allows one bounce.
    /// </summary>
    public int countContactWithWalls = 1;
    public LayerMask EnemyHitLayer;
    private float startBulletSpeed;

    void Start()
    {
        rigBody = GetComponent<Rigidbody>();
        currentVelocity = transform.right * speed;
        rigBody.velocity = currentVelocity;
    }

    public void Update()
    {
        // Zero means the speed has not been recorded yet; it is captured on the first frame the
        // bullet is moving.
        if (startBulletSpeed == 0f) {
            startBulletSpeed = rigBody.velocity.magnitude;
        }
        var vel = rigBody.velocity.magnitude;
        // With a start speed of 6, the bullet is pushed back to 6 once it falls below 4.2.
        if (vel < startBulletSpeed * 0.7) {
            rigBody.velocity = rigBody.velocity.normalized * startBulletSpeed;
        }
    }

    public void SyncUpdate(float distance)
    {
        StartCoroutine(Sync(distance));
    }

    private IEnumerator Sync(float distance)
    {
        // Waits one frame so that Update has recorded startBulletSpeed before the boost is built
        // on it.
        yield return null;
        distance *= 2;
        float speedsync = speed / 2;

        // Adds speed/2 to the base speed and counts down the doubled distance by the extra travel
        // per physics step. For example, speed 6 and distance 0.5 give a counter of 1.0 that drops
        // by 0.06 per 0.02 s step.
        while (distance > 0)
        {
            rigBody.velocity = rigBody.velocity.normalized * (startBulletSpeed + speedsync);
            distance -= speedsync * Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        while (speedsync > 1)
        {
            // Shrinks the extra speed by a factor of 1 - fixedDeltaTime*speed/4 each step (0.97
            // for 0.02 s and speed 6) until it is at most 1, and then snaps back to the exact base
            // speed.
            speedsync -= speedsync * Time.fixedDeltaTime * speed / 4;
            rigBody.velocity = rigBody.velocity.normalized * (startBulletSpeed + speedsync);
            yield return new WaitForFixedUpdate();
        }
        rigBody.velocity = rigBody.velocity.normalized * startBulletSpeed;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Enemy" || collision.gameObject.tag == "Hero") {
            BaseTankPVP enemy = collision.gameObject.GetComponent<BaseTankPVP>();
            if (enemy != null ) {
                enemy.TakeDamage(damage, this);
            } else {
                // Targets without BaseTankPVP are expected to have BaseTank.
                collision.gameObject.GetComponent<BaseTank>().TakeDamage(damage, null);
            }
            Destroy(gameObject);
        } else if (collision.gameObject.tag == "Barrel") {
            Destroy(gameObject);
        } else {
            countContactWithWalls -= 1;
            if (countContactWithWalls < 0) {
                Destroy(gameObject);
            } else {
                // Reflects the stored launch velocity, not the current one, so after a bounce the
                // speed returns to the launch speed.
                currentVelocity = Vector3.Reflect(currentVelocity, collision.contacts[0].normal);
                rigBody.velocity = currentVelocity;
            }
            // The wall effect plays both on a bounce and when the final bounce destroys the
            // bullet.
            AddEffectShotWall();
        }
    }
}
