/*
 * Makes an enemy tank aim and shoot at the HeroTank found once at start, using the same two-ray
 * muzzle line-of-sight test as BaseEnemyTank. It drives in random directions without ever pausing,
 * and picks a new direction as soon as it is slow or has gone 2–3 units.
 */
using UnityEngine;

public class EnemyTank : BaseTank
{
    private HeroTank target;

    public LayerMask maskWithoutEnemy;

    public float minMoveDistanceForChangeDirection = 2f, maxMoveDistanceForChangeDirection = 3f;
    private Vector3 startPosAfterChangeMove;
    private float distanceForChangeDirection;

    #region Standart

    protected override void StartInit()
    {
        // Looked up only once. After the hero is destroyed, Unity's object comparison makes target
        // test false, so the tank stops aiming.
        target = FindObjectOfType<HeroTank>();

        base.StartInit();
    }
    private void FixedUpdate()
    {
        UpdateTankPosition();
    }
    private void Update()
    {
        base.Update();
        Move();

        // The tank aims every frame. needShoot only decides whether CalculateAngleTower also calls
        // Shoot, which still waits on reload.
        if (target)
        {
            if (IsAccessShoot())
            {
                CalculateAngleTower(Camera.main.WorldToScreenPoint(target.transform.position), true);
            }
            else
            {
                CalculateAngleTower(Camera.main.WorldToScreenPoint(target.transform.position), false);
            }
        }
    }

    /// <summary>
    /// Uses the cached target rather than GameManager.hero. The second ray is cast only when the
    /// first hits nothing.
    /// </summary>
    private bool IsAccessShoot()
    {
        if (target)
        {
            Vector3 heroPos1 = new Vector3(target.checkHit1.position.x - spawnerBulletTransform.position.x, 0, target.checkHit1.position.z - spawnerBulletTransform.position.z);
            Vector3 heroPos2 = new Vector3(target.checkHit2.position.x - spawnerBulletTransform.position.x, 0, target.checkHit2.position.z - spawnerBulletTransform.position.z);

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

    private void Move()
    {
        // With moveForce above 0, the speed is 0 on the first frame, so a direction is picked at
        // once. Each later trigger re-picks immediately, with no stop in between.
        if (rigBody.velocity.magnitude < moveForce * 0.6 || Vector3.Distance(startPosAfterChangeMove, transform.position) > distanceForChangeDirection)
        {
            ChangeDirection();
        }
    }

    private void ChangeDirection()
    {
        startPosAfterChangeMove = transform.position;
        distanceForChangeDirection = Random.Range(minMoveDistanceForChangeDirection, maxMoveDistanceForChangeDirection);
        MoveTo(new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)));
    }

    #endregion
}
