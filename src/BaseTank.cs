/*
 * Shared tank body for the hero and for enemies: velocity driving, a turret aimed at a screen
 * point, reload-limited shooting, health and death. Subclasses call UpdateTankPosition from
 * FixedUpdate and aim through CalculateAngleTower or SetAngleTower, while Update counts the reload
 * timers down and reapplies the stored tower angle every frame. Shoot claims a ready slot in
 * reloadingTimes and spawns bullets through the overridable AddBullet, which also triggers recoil,
 * particles and sound. TakeDamage, also reached through ExplosionListener, updates health, the
 * GameManager counts and the effects, and destroys the tank at zero health.
 */
using System.Collections;
using UnityEngine;

public class BaseTank : MonoBehaviour, ExplosionListener
{
    protected Rigidbody rigBody;

    public float moveForce = 5f;
    protected Vector3 moveVec = Vector3.zero;

    public GameObject tankTowerObject;
    public BaseBullet bulletPrefab;
    public Transform spawnerBulletTransform;
    /// <summary>
    /// Number of shots reloading on separate timers; each slot in reloadingTimes can fire once its
    /// value reaches 0.
    /// </summary>
    public int countBulletsIndependent = 1;
    public bool needStartReloading;
    public float reloadDuration = 1f;
    protected float[] reloadingTimes;

    private float angleTower;
    public int countHealth = 3;
    protected int maxCountHealth;
    /// <summary>
    /// Offset between the computed aim angle and the tower model's y rotation. It is subtracted
    /// when the angle is read in StartInit and added back whenever the angle is written.
    /// </summary>
    public float addedAngle;

    public bool isHero;

    public ParticleSystem shotAnimationParticle;
    private Vector3 startPositionTowerObject;
    public float startAngleTowerObject;
    protected bool isSleepMove;

    public AudioClip shootSound, hitSound, explosionSound;
    protected bool noTakingDamage;

    private void Start()
    {
        StartInit();
    }

    /// <summary>
    /// Registers non-hero tanks with GameManager, and caches the starting health as the maximum
    /// used for the health-bar ratio.
    /// </summary>
    protected virtual void StartInit()
    {
        if (!isHero && GameManager.instance)
        {
            GameManager.instance.IncreaseEnemyTanks(this);
        }

        maxCountHealth = countHealth;

        if (tankTowerObject)
        {
            startPositionTowerObject = tankTowerObject.transform.localPosition;
        }

        reloadingTimes = new float[countBulletsIndependent];
        for (int i = 0; i < countBulletsIndependent; i++)
        {
            if (needStartReloading)
            {
                reloadingTimes[i] = reloadDuration;
                if (!isHero)
                {
                    // Enemies get up to ±30% jitter on the first reload. With reloadDuration 1,
                    // their first shot becomes ready between 0.7 and 1.3 seconds.
                    reloadingTimes[i] += Random.Range(-0.3f * reloadDuration, 0.3f * reloadDuration);
                }
            }
            else
            {
                reloadingTimes[i] = 0;
            }
        }

        rigBody = GetComponent<Rigidbody>();

        if (tankTowerObject)
        {
            angleTower = tankTowerObject.transform.eulerAngles.y - addedAngle;
        }
    }

    #region Move

    /// <summary>
    /// Writes velocity directly on every physics step, replacing whatever forces produced. The hull
    /// turns toward the heading Atan2(x, z) plus 90, wrapped to -180..180, at up to 350 degrees per
    /// second. Example: moveVec (1,0,0) gives 90 + 90 = 180, which wraps to -180.
    /// </summary>
    protected void UpdateTankPosition()
    {
        if (isSleepMove)
        {
            rigBody.velocity = Vector3.zero;
        }
        else
        {
            rigBody.velocity = moveVec * moveForce;

            if (moveVec != Vector3.zero)
            {
                float angle = normalizeAngle((Mathf.Atan2(moveVec.x, moveVec.z) * Mathf.Rad2Deg) + 90.0f);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0, angle, 0), 350 * Time.deltaTime);
            }
        }
    }

    protected void UpdateTowerRotation()
    {
        if (tankTowerObject)
        {
            tankTowerObject.transform.eulerAngles = new Vector3(tankTowerObject.transform.eulerAngles.x, angleTower + addedAngle, tankTowerObject.transform.eulerAngles.z);
        }
    }

    /// <summary>
    /// Takes the angle of the screen-space offset from the tank to touchPos. A point straight above
    /// the tank, with dif (0,1), gives -90 - 90 = -180. Shoot receives this same screen point,
    /// which AddBullet gets with z 0.
    /// </summary>
    public void CalculateAngleTower(Vector2 touchPos, bool needShoot)
    {
        Vector2 objectPos = Camera.main.WorldToScreenPoint(transform.position);
        Vector2 dif = touchPos - objectPos;

        angleTower = -Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg - 90;

        UpdateTowerRotation();

        if (needShoot)
        {
            Shoot(touchPos);
        }
    }

    /// <summary>
    /// Uses the same formula as CalculateAngleTower with a direction that is already known, and
    /// never fires.
    /// </summary>
    public void SetAngleTower(Vector2 direction)
    {
        angleTower = -Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;

        UpdateTowerRotation();
    }

    public void Shoot(Vector2 touchPos)
    {
        if (IsAccessShoot(true))
        {
            AddBullet(touchPos);
        }
    }

    /// <summary>
    /// Takes the first slot whose timer has run out; when needSetReloadTime is true, that slot
    /// starts a full reload. With countBulletsIndependent 2, two shots can go out back to back
    /// before both have to wait.
    /// </summary>
    private bool IsAccessShoot(bool needSetReloadTime)
    {
        for (int i = 0; i < countBulletsIndependent; i++)
        {
            if (reloadingTimes[i] <= 0)
            {
                if (needSetReloadTime)
                {
                    reloadingTimes[i] = reloadDuration;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps 2D input onto the ground plane as (-y, 0, x): input (1,0) drives along +z and input
    /// (0,1) along -x. The vector is not normalized, so its length scales the speed.
    /// </summary>
    public void MoveTo(Vector2 ax)
    {
        moveVec = new Vector3(-ax.y, 0, ax.x);
    }

    #endregion

    private void RefreshReloadingTimes()
    {
        if (reloadingTimes != null)
        {
            for (int i = 0; i < countBulletsIndependent; i++)
            {
                // Clamped at 0, so a ready slot stays at exactly 0 until it is claimed.
                reloadingTimes[i] = Mathf.Max(reloadingTimes[i] - Time.deltaTime, 0);
            }
        }
    }

    /// <summary>
    /// Setting the world yaw every frame keeps the tower pointing the same way while the hull
    /// rotates underneath it.
    /// </summary>
    protected virtual void Update()
    {
        RefreshReloadingTimes();

        UpdateTowerRotation();
    }

    public void TakeDamage(int damage, BaseBullet bullet)
    {
        // Hits are ignored while noTakingDamage is set or once health is at or below zero.
        if (countHealth <= 0 || noTakingDamage)
        {
            return;
        }
        countHealth -= damage;

        // The effect is chosen from the new health: the death effect at 0 or below, else the
        // explosion effect for explosive bullets, else the normal one. A null bullet always takes
        // the normal branch.
        GameObject prefabEffect = null;
        if (GameManager.instance)
        {
            if (countHealth <= 0)
            {
                prefabEffect = GameManager.instance.prefabEffectDead;
            }
            else if (bullet && bullet.isExplosionDamage)
            {
                prefabEffect = GameManager.instance.prefabEffectExplosionDamage;
            }
            else
            {
                prefabEffect = GameManager.instance.prefabEffectNormalDamage;
            }
        }

        if (isHero && GameManager.instance)
        {
            // Sends a percentage; for example, countHealth 2 of 3 gives 66.7.
            GameManager.instance.RefreshHealthBar((float)countHealth / maxCountHealth * 100);
        }

        if (countHealth <= 0)
        {
            if (isHero)
            {
                if (GameManager.instance)
                {
                    GameManager.instance.StartShowGameOver();
                }
            }
            else
            {
                if (GameManager.instance)
                {
                    GameManager.instance.DecreaseEnemyTanks(this);
                }
            }

            if (GameManager.instance)
            {
                // Every destroyed tank, the hero included, leaves a stickman ragdoll at its
                // position.
                GameManager.instance.AddStickmanRagdoll(transform.position);
            }

            if (SoundManager.instance)
            {
                SoundManager.instance.PlaySound(explosionSound, 1);
            }

            // Unity's Destroy takes effect at the end of the frame, so the effect below still
            // spawns from this position.
            Destroy(gameObject);
        }
        else
        {
            if (SoundManager.instance)
            {
                SoundManager.instance.PlaySound(hitSound, 0.6f);
            }
        }

        if (prefabEffect)
        {
            GameObject temp = Instantiate(prefabEffect, transform.position, prefabEffect.transform.rotation);
            // Takes the height from the prefab rather than from the tank, so every effect sits at
            // the prefab's y.
            temp.transform.position = new Vector3(temp.transform.position.x, prefabEffect.transform.position.y, temp.transform.position.z);

            // Each spawned effect also plays GameManager.instance.explode, on top of the hit or
            // explosion sound played above.
            SoundManager.instance.PlaySound(GameManager.instance.explode, 1);

            Destroy(temp, 2.0f);
        }
    }

    /// <summary>
    /// Wraps into [-180, 180): 270 becomes -90, and -190 becomes 170.
    /// </summary>
    private float normalizeAngle(float value)
    {
        while (value < -180)
        {
            value += 360;
        }

        while (value >= 180)
        {
            value -= 360;
        }

        return value;
    }

    // Shoot
    public virtual void AddBullet(Vector3 position)
    {
        // position is whatever Shoot received, which is the screen-space aim point. Subclasses
        // override this method to change how many bullets are fired or where they aim.
        BaseBullet bullet = Instantiate(bulletPrefab, spawnerBulletTransform.position, spawnerBulletTransform.rotation);
        bullet.SetLayer(isHero);
        bullet.Shoot(position);
        PlayShotAnimation();
    }

    #region ExplosionListener

    public void ExplosionDamage(int damage)
    {
        // Explosions pass no bullet, so a surviving tank shows the normal hit effect.
        TakeDamage(damage, null);
    }

    public void PlayShotAnimation()
    {
        TowerKickBack();

        if (shotAnimationParticle)
        {
            shotAnimationParticle.Play();
        }

        if (SoundManager.instance)
        {
            SoundManager.instance.PlaySound(shootSound, 1);
        }
    }

    // Отдача башни
    public void TowerKickBack()
    {
        // The recoil direction comes from the tower's local yaw minus 90 plus
        // startAngleTowerObject, and the tower moves 0.3 units along it.
        float radAngle = (tankTowerObject.transform.localEulerAngles.y - 90 + startAngleTowerObject) * Mathf.Deg2Rad;
        Vector3 offsetDir = new Vector3(Mathf.Sin(radAngle) * 0.3f, 0, Mathf.Cos(radAngle) * 0.3f);

        // Both legs run from the rest position captured in StartInit, not from the tower's current
        // position.
        StartCoroutine(TowerKickBack(startPositionTowerObject, startPositionTowerObject + offsetDir, 0.07f));
    }

    IEnumerator TowerKickBack(Vector3 pos1, Vector3 pos2, float time)
    {
        // Each leg takes about 0.07 seconds because t advances by frame time divided by 0.07. At
        // 60 fps, t runs 0, 0.24, 0.48, 0.71, 0.95.
        for (float t = 0f; t < 1; t += Time.deltaTime / time)
        {
            tankTowerObject.transform.localPosition = Vector3.Lerp(pos1, pos2, t);
            yield return null;
        }

        for (float t = 0f; t < 1; t += Time.deltaTime / time)
        {
            tankTowerObject.transform.localPosition = Vector3.Lerp(pos2, pos1, t);
            yield return null;
        }
    }

    #endregion
}
