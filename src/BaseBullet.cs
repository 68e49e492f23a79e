/*
 * Base class for projectiles. It holds damage, picks the hero or enemy layer and trail, turns the
 * bullet to face along its frame-to-frame motion in FixedUpdate, and spawns a hit effect. Shoot
 * does nothing here and is overridden by subclasses.
 */
using UnityEngine;

public class BaseBullet : MonoBehaviour
{
    public int damage = 1;
    public Transform rotateView;
    public bool isExplosionDamage = false;
    public GameObject trailHero;
    public GameObject trailEnemy;
    Vector3 prevPosition;
    private void Awake()
    {
        // Seeded in Awake so the first FixedUpdate measures real motion rather than motion from
        // the origin.
        prevPosition = transform.position;
    }
    public virtual void SetLayer (bool isHero)
    {
        // Exactly one trail is active. The layer name separates hero bullets from enemy bullets.
        if(isHero)
        {
            gameObject.layer = LayerMask.NameToLayer("BulletHero");
            trailHero.SetActive(true);
            trailEnemy.SetActive(false);
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("BulletEnemy");
            trailHero.SetActive(false);
            trailEnemy.SetActive(true);
        }
    }
	public virtual void Shoot (Vector3 position)
    {
		
	}
    void FixedUpdate()
    {
        RotateBullet();
    }

    public void RotateBullet ()
    {
        var velocity = transform.position - prevPosition;
        // Skipped when the bullet has not moved, since LookRotation needs a non-zero direction.
        if (velocity != Vector3.zero)
        {
            Quaternion rotation = Quaternion.LookRotation(velocity);
            transform.localRotation = rotation;
        }
        prevPosition = transform.position;
    }

    public void AddEffectShotWall()
    {
        if (GameManager.instance && GameManager.instance.prefabEffectNormalDamage)
        {
            GameObject efx = Instantiate(GameManager.instance.prefabEffectNormalDamage, transform.position, Quaternion.identity);
            // The effect removes itself after 2 seconds.
            Destroy(efx, 2);
        }
    }
}
