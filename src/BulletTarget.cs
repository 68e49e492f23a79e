using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Homing bullet. Each frame it moves toward its target at speed, keeping its own height. It is
/// destroyed on any collision, after damaging a tank it hits, or after lifeDuration seconds. Only
/// bullets not on the BulletHero layer pick a target, always the hero, so hero bullets stay where
/// they are until their lifetime ends.
/// </summary>
public class BulletTarget : BaseBullet
{
    public float speed = 4f;
    public float maxHeight = 4;
    public float forwardLenght = 2;
    public float lifeDuration = 5;
    private Transform target;
    private Vector3 finishPosition;
    
	void Start ()
    {
        // Start clears the target, so Update looks it up again on the next frame.
        target = null;
        Destroy(this.gameObject, lifeDuration);
    }
    void Update ()
    {
		if(target)
        {
            Vector3 pos = Vector3.MoveTowards(transform.position, target.transform.position, speed * Time.deltaTime);
            // Keeps the height fixed, so the chase stays flat.
            pos.y = transform.position.y;
            transform.position = pos;
        }
        else
        {
            FindTarget();
        }
	}
    void FindTarget ()
    {
        if (gameObject.layer == LayerMask.NameToLayer("BulletHero"))
        {

        }
        else
        {
            if (GameManager.hero)
            {
                target = GameManager.hero.transform;
            }
        }
    }
	public override void Shoot (Vector3 position)
    {
        FindTarget();
    }
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Enemy" || collision.gameObject.tag == "Hero")
        {
            BaseTank baseTank = collision.gameObject.GetComponent<BaseTank>();
            baseTank.TakeDamage(damage, this);
            Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Moves the bullet in a straight line to the position over timeToMove seconds, then calls
    /// Shoot at the hero, if there is one.
    /// </summary>
    public IEnumerator MoveToPosition(Transform transform, Vector3 position, float timeToMove)
    {
        Vector3 currentPos = transform.position;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / timeToMove;
            transform.position = Vector3.Lerp(currentPos, position, t);
            yield return null;
        }
        if(GameManager.hero)
        {
            Shoot(GameManager.hero.transform.position);
        }
    }
}
