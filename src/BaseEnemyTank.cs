/*
 * Adds enemy driving and targeting on top of BaseTank. Each frame it turns the tower toward
 * GameManager.hero's screen position, and it fires only when a ray from the muzzle reaches an
 * object tagged Hero. Movement is a wander: the tank drives in a random direction until it slows
 * or has gone a random distance, pauses for delayMoveDuration, then picks a new direction.
 * Velocity is written in FixedUpdate, while the decision logic runs in Update.
 */
using UnityEngine;

public class BaseEnemyTank : BaseTank
{
    public LayerMask maskWithoutEnemy;

    public float minMoveDistanceForChangeDirection = 2f, maxMoveDistanceForChangeDirection = 3f;
    private Vector3 startPosAfterChangeMove;
    private float distanceForChangeDirection;
    public float delayMoveDuration;

    #region Standart

    protected override void StartInit()
    {
        base.StartInit();
    }
    private void FixedUpdate()
    {
        UpdateTankPosition();
    }
    private void Update()
    {
        // base.Update counts the reload timers down and reapplies the stored tower angle before
        // the new aim is computed.
        base.Update();
        Move();

        if (GameManager.hero)
        {
            if (IsAccessShoot())
            {
                CalculateAngleTower(Camera.main.WorldToScreenPoint(GameManager.hero.transform.position), true);
            }
            else
            {
                CalculateAngleTower(Camera.main.WorldToScreenPoint(GameManager.hero.transform.position), false);
            }
        }
    }

    /// <summary>
    /// Casts flat rays (y zeroed) from the muzzle toward the hero's checkHit1 and checkHit2 points,
    /// up to 100 units, against maskWithoutEnemy. The second ray is cast only when the first hits
    /// nothing, and whichever hit is found must be tagged Hero.
    /// </summary>
    protected virtual bool IsAccessShoot()
    {
        if (GameManager.hero)
        {
            Vector3 heroPos1 = new Vector3(GameManager.hero.checkHit1.position.x - spawnerBulletTransform.position.x, 0, GameManager.hero.checkHit1.position.z - spawnerBulletTransform.position.z);
            Vector3 heroPos2 = new Vector3(GameManager.hero.checkHit2.position.x - spawnerBulletTransform.position.x, 0, GameManager.hero.checkHit2.position.z - spawnerBulletTransform.position.z);

            if (Physics.Raycast(spawnerBulletTransform.position, heroPos1, out RaycastHit hitInfo, 100, maskWithoutEnemy) ||
                Physics.Raycast(spawnerBulletTransform.position, heroPos2, out hitInfo, 100, maskWithoutEnemy))
            {
                if (hitInfo.transform.tag == "Hero")
                {
                    return true;
                }
            }
        }

        return false;
    }

    #endregion

    #region Move

    /// <summary>
    /// isSleepMove both skips this check and makes UpdateTankPosition hold the tank still, so only
    /// one ChangeDirection is scheduled per stop. A moveForce of 0 or less never wanders.
    /// </summary>
    private void Move()
    {
        if (isSleepMove)
        {
            return;
        }
        if (moveForce <= 0)
        {
            return;
        }

        // With moveForce 5, a speed under 3 or travel past the chosen 2–3 units starts a stop. On
        // the first frame the speed is 0, so the first direction is picked after one delay.
        if (rigBody.velocity.magnitude < moveForce * 0.6 || Vector3.Distance(startPosAfterChangeMove, transform.position) > distanceForChangeDirection)
        {
            isSleepMove = true;
            Invoke("ChangeDirection", delayMoveDuration);
        }
    }

    /// <summary>
    /// Runs through Invoke after the pause. It resets the distance origin, then steers along a
    /// random vector whose components each lie in -1..1, so the speed varies with that vector's
    /// length.
    /// </summary>
    private void ChangeDirection()
    {
        isSleepMove = false;
        startPosAfterChangeMove = transform.position;
        distanceForChangeDirection = Random.Range(minMoveDistanceForChangeDirection, maxMoveDistanceForChangeDirection);
        MoveTo(new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)));
    }

    #endregion
}
