/*
 * Arcing shot toward a point. Shoot enforces a minimum distance of 2, derives a flight time
 * clamped to 0.6–2 s, and starts a coroutine that moves the bullet along a sine-shaped arc.
 * Hitting a tank or the ground calls EndMoveToPosition, which spawns the explosion on the bullet's
 * layer and destroys the bullet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletCurve : BaseBullet
{
    private Vector3 finishPosition;
    public GameObject explosionPrefab;
    public float speed = 6;
    public float maxHeight = 4;
    public override void SetLayer(bool isHero)
    {
        if (isHero)
        {
            gameObject.layer = LayerMask.NameToLayer("BulletHeroCurve");
            trailHero.SetActive(true);
            trailEnemy.SetActive(false);
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("BulletEnemyCurve");
            trailHero.SetActive(false);
            trailEnemy.SetActive(true);
        }
    }
	public override void Shoot (Vector3 position)
    {
        finishPosition = position;
        float distance = Vector3.Distance(transform.position, finishPosition);
        float minDistanceToMove = 2;
        // Example: a target 1 unit away is pushed out to 2 units in the same XZ direction, keeping
        // the target's height.
        if (distance < minDistanceToMove)
        {
            distance = minDistanceToMove;
            Vector3 dirShoot = finishPosition - transform.position;
            float angle = Mathf.Atan2(dirShoot.z, dirShoot.x);
            finishPosition = new Vector3(transform.position.x + Mathf.Cos(angle) * distance, finishPosition.y, transform.position.z + Mathf.Sin(angle) * distance);
        }

        // Example: at speed 6, a distance of 9 takes 1.5 s, a distance of 2 gives 0.33 s, raised
        // to 0.6, and a distance of 20 gives 3.3 s, capped at 2.
        float timeToMove = distance / speed;
        if (timeToMove < 0.6f)
            timeToMove = 0.6f;
        if (timeToMove > 2)
            timeToMove = 2;
        StartCoroutine(MoveToPosition(transform, finishPosition, timeToMove));

    }
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Enemy" || collision.gameObject.tag == "Hero")
        {
            BaseTank baseTank = collision.gameObject.GetComponent<BaseTank>();
            baseTank.TakeDamage(damage, this);
            EndMoveToPosition();
        }
        else if (collision.gameObject.tag == "Ground")
        {
            EndMoveToPosition();
        }
        else
        {

        }
    }
    /// <summary>
    /// The transform parameter hides the component's own transform inside this method.
    /// </summary>
    public IEnumerator MoveToPosition(Transform transform, Vector3 position, float timeToMove)
    {
        Vector3 currentPos = transform.position;
        float t = 0;
        // t runs to 1.5. After passing the target at t = 1, the bullet continues in the same
        // direction for half the original distance.
        while (t < 1.5)
        {
            t += Time.deltaTime / timeToMove;
            Vector3 nextPos;
            if (t < 1f)
            {
                nextPos = Vector3.Lerp(currentPos, position, t);
            }
            else
            {
                nextPos = Vector3.Lerp(position, position - currentPos + position, t - 1);
            }
            // Height is sin(t·π)·maxHeight. It peaks at t = 0.5, is 0 at the target, and goes
            // negative after t = 1, down to −maxHeight at t = 1.5.
            nextPos.y = nextPos.y + (Mathf.Sin(t * Mathf.PI) * maxHeight);
            transform.position = nextPos;
            yield return null;
        }
    }
    public virtual void EndMoveToPosition()
    {
        if(explosionPrefab)
        {
            GameObject explosion = Instantiate(explosionPrefab);
            explosion.transform.parent = null;
            explosion.transform.rotation = Quaternion.identity;
            // Uses the bullet's XZ and the prefab's own height. The copied layer makes the
            // explosion belong to the same side as the bullet.
            explosion.transform.position = new Vector3(transform.position.x, explosion.transform.position.y, transform.position.z);
            explosion.layer = gameObject.layer;
        }
        Destroy(gameObject);

        // Destroy takes effect at the end of the frame, so the effect still spawns at the bullet's
        // position.
        AddEffectShotWall();
    }
}
