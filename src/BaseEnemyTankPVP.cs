/*
 * AI tank that wanders and fires at the hero tank when it has line of sight. Update moves, keeps
 * the health bar over the tank, and aims the turret at the hero's screen position, asking to fire
 * only when a raycast reaches the hero. Move puts the tank to sleep when it stalls or has gone far
 * enough, and then schedules ChangeDirection after delayMoveDuration. ChangeDirection picks a
 * random heading and feeds it to the shared MoveTo/UpdateTankPosition path in BaseTankPVP.
 */
using UnityEngine;

public class BaseEnemyTankPVP : BaseTankPVP
{
    public LayerMask maskWithoutEnemy;
    public float minMoveDistanceForChangeDirection = 2f;
    public float maxMoveDistanceForChangeDirection = 3f;

    private Vector3 startPosAfterChangeMove;
    private float distanceForChangeDirection;
    public float delayMoveDuration;
    private HeroTankPVP target;

    public GameObject hpBar;

    protected override void StartInit()
    {
        // The target is found before base init runs; if no HeroTankPVP exists, the tank never aims
        // or fires.
        target = FindObjectOfType<HeroTankPVP>();
        base.StartInit();
    }

    void FixedUpdate()
    {
        UpdateTankPosition();
    }

    void Update()
    {
        // Calls the base Update explicitly so reload timers and turret rotation still advance.
        base.Update();
        Move();
        // Only x and z follow the tank, so the bar keeps its own height.
        hpBar.transform.position = new Vector3(gameObject.transform.position.x, hpBar.transform.position.y, gameObject.transform.position.z);
        if (target != null) {
            if (IsAccessShoot() == true) {
                // Even when firing is requested, the base reload check can still block the shot.
                CalculateAngleTower(Camera.main.WorldToScreenPoint(target.transform.position), true, false);
            } else {
                CalculateAngleTower(Camera.main.WorldToScreenPoint(target.transform.position), false, false);
            }
        }
    }

    /// <summary>
    /// Casts from the muzzle toward two hit points on the hero, flattened to the ground plane, and
    /// returns true only if the first object hit is tagged Hero. Because of the short-circuit, the
    /// second ray is cast only when the first hits nothing.
    /// </summary>
    protected virtual bool IsAccessShoot()
    {
        if (target != null) {
            RaycastHit hit;
            Vector3 forward = new Vector3(target.checkHit1.position.x - spawnerBulletTransform.position.x, 0, target.checkHit1.position.z - spawnerBulletTransform.position.z);
            Vector3 forward2 = new Vector3(target.checkHit2.position.x - spawnerBulletTransform.position.x, 0, target.checkHit2.position.z - spawnerBulletTransform.position.z);
            if (Physics.Raycast(spawnerBulletTransform.position, forward, out hit, 100f, maskWithoutEnemy) || Physics.Raycast(spawnerBulletTransform.position, forward2, out hit, 100f, maskWithoutEnemy))
            {
                if (hit.transform.tag == "Hero") {
                    return true;
                }
            }
        }
        return false;
    }

    void Move()
    {
        if (isSleepMove == true) {
            return;
        }
        if (moveForce <= 0) {
            return;
        }
        // The first call always triggers, because velocity starts at zero and
        // distanceForChangeDirection starts at 0. With moveForce 5, the tank counts as stalled
        // below 3 units per second.
        if (rigBody.velocity.magnitude < moveForce * 0.6 || Vector3.Distance(startPosAfterChangeMove, transform.position) > distanceForChangeDirection) {
            // Sleeping zeroes the velocity in UpdateTankPosition and stops this check from
            // scheduling another Invoke until ChangeDirection clears the flag.
            isSleepMove = true;
            Invoke("ChangeDirection", delayMoveDuration);
        }
    }

    private void ChangeDirection()
    {
        isSleepMove = false;
        startPosAfterChangeMove = transform.position;
        distanceForChangeDirection = Random.Range(minMoveDistanceForChangeDirection, maxMoveDistanceForChangeDirection);
        // The direction is not normalized, so its length ranges up to about 1.41, and the move
        // speed scales with it.
        Vector2 direction = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        while (true) {
            RaycastHit hit1;
            // Re-rolls while a ray that starts one direction-step ahead hits a Wall within 3
            // units; any other hit, or no hit, accepts the direction.
            if (Physics.Raycast(transform.position + new Vector3(direction.x, 0, direction.y), new Vector3(direction.x, 0, direction.y), out hit1, 3f)) {
                if (hit1.transform.tag == "Wall") {
                    direction = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                    continue;
                } else {
                    break;
                }
            }
            break;
        }
        MoveTo(direction);
    }
}
