/*
 * Straight bouncing bullet. Start sends it along its local right at speed. Update tops the speed
 * back up if it drops too far. Hitting a tank deals damage and destroys it, a Barrel destroys it,
 * and any other surface reflects it until countContactWithWalls runs out.
 */
using UnityEngine;

public class Bullet : BaseBullet
{
    public float speed = 6f;
    public int countContactWithWalls = 1;
    protected Rigidbody rigBody;
    protected Vector3 currentVelocity;
	// Use this for initialization
	void Start ()
    {
        rigBody = GetComponent<Rigidbody>();
        currentVelocity = transform.right * speed;
        rigBody.velocity = currentVelocity;
	}
    private float startBulletSpeed;
    public void Update ()
    {
        // Zero means "not measured yet", so the first Update records the speed set in Start.
        if(startBulletSpeed == 0)
        {
            startBulletSpeed = rigBody.velocity.magnitude;
        }
        var curSpeed = rigBody.velocity.magnitude;
        // Example: at a start speed of 6, any speed below 4.2 is set back to 6 in the same
        // direction.
        if(curSpeed < startBulletSpeed * 0.7)
        {
            rigBody.velocity = rigBody.velocity.normalized * startBulletSpeed;
        }
    }
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Enemy" || collision.gameObject.tag == "Hero")
        {
            BaseTank baseTank = collision.gameObject.GetComponent<BaseTank>();
            if (baseTank != null)
            {
                baseTank.TakeDamage(damage, this);
            }
            else
            {
                // Tanks without BaseTank are treated as PVP tanks and given a null source.
                var tankPVP = collision.gameObject.GetComponent<BaseTankPVP>();
                tankPVP.TakeDamage(damage, null);
            }
            Destroy(gameObject);
        }
        else if(collision.gameObject.tag == "Barrel")
        {
            Destroy(gameObject);
        }
        else
        {
            // With the default of 1, the first wall hit leaves 0 and bounces. The second leaves -1
            // and destroys the bullet.
            countContactWithWalls = countContactWithWalls - 1;
            if (countContactWithWalls < 0)
            {
                Destroy(gameObject);
            }
            else
            {
                // Reflects the stored velocity rather than the physics one, so each bounce keeps
                // the full speed.
                currentVelocity = Vector3.Reflect(currentVelocity, collision.contacts[0].normal);
                rigBody.velocity = currentVelocity;
            }

            AddEffectShotWall();
        }
    }
}
