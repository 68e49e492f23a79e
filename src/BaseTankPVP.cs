/*
 * Shared tank logic for networked play: movement, turret aiming, multi-slot reloading, firing,
 * damage, death and recoil. Input or AI sets moveVec through MoveTo, and UpdateTankPosition
 * applies it as velocity and turns the body toward it. CalculateAngleTower turns a screen position
 * into a turret yaw and, if asked and a reload slot is free, spawns a bullet. Each reload slot in
 * reloadingTimes counts down in Update. TakeDamage acts only on the owning Photon client, which
 * updates the health bar, mirrors it to the other side and handles the win or loss.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BaseTankPVP : Photon.MonoBehaviour, ExplosionListener
{
    protected Rigidbody rigBody;
    public bool isHero;
    public GameObject tankTowerObject;
    public float moveForce = 5f;
    /// <summary>
    /// Desired move direction in world x/z, set by MoveTo and read each physics step by
    /// UpdateTankPosition.
    /// </summary>
    protected Vector3 moveVec = Vector3.zero;

    public int countBulletsIndependent = 1;
    public BaseBulletPVP bulletPrefab;
    public float reloadDuration = 1f;
    public Transform spawnerBulletTransform;
    public bool needStartReloading;
    /// <summary>
    /// One countdown per independent bullet slot; a slot at 0 is ready to fire. The array is sized
    /// to countBulletsIndependent in StartInit.
    /// </summary>
    protected float[] reloadingTimes;

    /// <summary>
    /// Turret yaw in degrees before addedAngle is applied.
    /// </summary>
    private float angleTower;    

    public int countHealth = 3;
    protected int maxCountHealth;

    public float addedAngle;
    public ParticleSystem shotAnimationParticle;

    private Vector3 startPositionTowerObject;
    public float startAngleTowerObject;

    protected bool isSleepMove;

    protected AudioSource audioSource;
    public AudioClip shootSound;
    public AudioClip hitSound;
    public AudioClip explosionSound;

    protected InGameMenuPVP inGameMenu;

    public Image healthBar;

    [HideInInspector]
    public bool invertedControl = false;
    
    void Start()
    {
        StartInit();
    }

    protected virtual void StartInit()
    {
        inGameMenu = FindObjectOfType<InGameMenuPVP>();
        audioSource = GetComponent<AudioSource>();
        // The starting health becomes the maximum used for the health bar fraction.
        maxCountHealth = countHealth;
        if (tankTowerObject) {
            startPositionTowerObject = tankTowerObject.transform.localPosition;
        }
        // Slots start full (at reloadDuration) when needStartReloading is set, so the first shot
        // waits one reload; otherwise they start ready.
        reloadingTimes = new float[countBulletsIndependent];
        for (int i = 0; i < countBulletsIndependent; i++)
        {
            if (needStartReloading == true) {
                reloadingTimes[i] = reloadDuration;
            } else {
                reloadingTimes[i] = 0f;
            }
        }
        rigBody = GetComponent<Rigidbody>();
        if (tankTowerObject) {
            // addedAngle is subtracted here so that UpdateTowerRotation, which adds it back,
            // leaves the turret unchanged on the first frame.
            angleTower = tankTowerObject.transform.eulerAngles.y - addedAngle;
        }
    }

    protected void UpdateTankPosition()
    {
        // A sleeping tank is held still every step instead of coasting.
        if (isSleepMove == true) {
            rigBody.velocity = Vector3.zero;
            return;
        }
        rigBody.velocity = moveVec * moveForce;
        if (moveVec != Vector3.zero) {
            // Converts the x/z direction into a yaw plus 90. For example, moveVec (0,0,1) gives
            // atan2(0,1)=0, so the yaw is 90. The body then turns toward it at up to 350 degrees
            // per second.
            var angle = normalizeAngle(Mathf.Atan2(moveVec.x, moveVec.z) * Mathf.Rad2Deg + 90);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0, angle, 0), 350f * Time.deltaTime);
        }
    }

    protected void UpdateTowerRotation()
    {
        if (tankTowerObject) {
            tankTowerObject.transform.eulerAngles = new Vector3(tankTowerObject.transform.eulerAngles.x, angleTower + addedAngle, tankTowerObject.transform.eulerAngles.z);
        }
    }

    /// <summary>
    /// Measures the angle from the tank's screen position to touchPos. For an offset of (1,0),
    /// atan2 gives 0 and the yaw is -90; for (0,1), it gives 90 and the yaw is -180. Inverted
    /// control negates the offset, which turns the turret 180 degrees.
    /// </summary>
    public void CalculateAngleTower(Vector2 touchPos, bool needShoot, bool isHero)
    {
        Vector2 screenPoint = Camera.main.WorldToScreenPoint(transform.position);
        var offset = touchPos - screenPoint;
        if (invertedControl == true) {
            angleTower = -Mathf.Atan2(-offset.y, -offset.x) * Mathf.Rad2Deg - 90;
        } else {
            angleTower = -Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg - 90;
        }

        UpdateTowerRotation();
        // The reload check runs only when firing is requested, and a successful check uses up a
        // slot.
        if (needShoot == true && IsAccessShoot(true)) {
            // The tank's own layer is passed so its bullet ignores the tank that fired it.
            AddBullet(touchPos, LayerMask.LayerToName(gameObject.layer), isHero);
        }
    }

    /// <summary>
    /// Returns true for the first slot that is ready and, if asked, restarts that slot's reload.
    /// With 2 slots and reloadDuration 1, two shots can fire back to back, and a third waits until
    /// a slot counts down to 0.
    /// </summary>
    private bool IsAccessShoot(bool needSetReloadTime)
    {
        for (int i = 0; i < countBulletsIndependent; i++) {
            if (reloadingTimes[i] <= 0f) {
                if (needSetReloadTime == true) {
                    reloadingTimes[i] = reloadDuration;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps a 2D stick vector to world x/z as (-y, 0, x). For example, (1,0) becomes (0,0,1).
    /// Inverted control yields the exact negation.
    /// </summary>
    public void MoveTo(Vector2 ax)
    {
        if (invertedControl == true) {
            moveVec = new Vector3(ax.y, 0f, -ax.x);
        } else {
            moveVec = new Vector3(-ax.y, 0f, ax.x);
        }
    }

    private void RefreshReloadingTimes()
    {
        // Guards against Update running before StartInit has allocated the array.
        if (reloadingTimes != null) {
            for (int i = 0; i < countBulletsIndependent; i++) {
                // Clamped at 0 so that the ready check (<= 0) holds until the slot is used.
                reloadingTimes[i] = Mathf.Max(reloadingTimes[i] - Time.deltaTime, 0f);
            }
        }
    }

    protected virtual void Update()
    {
        RefreshReloadingTimes();
        UpdateTowerRotation();
    }
    
    public void TakeDamage(int damage, BaseBulletPVP bullet)
    {
        // Damage to an already dead tank is ignored, so death handling runs once.
        if (countHealth <= 0) {
            return;
        }
        // Only the owning client applies damage; other clients learn the result through the RPCs
        // below.
        if (photonView.isMine == false) {
            return;
        }
        if (photonView.isMine) {
            countHealth -= damage;
            GameObject go = null;
            // Picks the effect: a death effect at zero health, otherwise an explosion or normal
            // hit effect depending on the bullet. A null bullet, as from ExplosionDamage, gives
            // the normal effect.
            if (GameManagerPVP.instance) {
                if (countHealth <= 0) {
                    go = GameManagerPVP.instance.prefabEffectDead;
                } else {
                    if (bullet && bullet.isExplosionDamage) {
                        go = GameManagerPVP.instance.prefabEffectExplosionDamage;
                    } else {
                        go = GameManagerPVP.instance.prefabEffectNormalDamage;
                    }
                }
            }
            // Fraction of remaining health; for example, 2 of 3 gives about 0.667.
            healthBar.fillAmount = (float)countHealth / maxCountHealth;
            // In bot matches there is no remote player, so no RPC is sent.
            if (PhotonNetworkManager.instance.vsBot == false) {
                photonView.RPC("UpdateHpBar", PhotonTargets.Others, healthBar.fillAmount);
            }
            if (countHealth <= 0) {
                if (GameManagerPVP.instance) {
                    GameManagerPVP.instance.AddStickmanRagdoll(transform.position);
                }
                // The hero's death shows the loss screen. An enemy's death clears every BulletPVP
                // in the scene, plays the death effect and sound, removes the tank's parent object
                // and shows the win screen.
                if (isHero == true) {
                    inGameMenu.Death();
                }
                if (isHero == true) {
                    Destroy(transform.parent.gameObject);
                } else {
                    BulletPVP[] bullets = FindObjectsOfType<BulletPVP>();
                    for (int i = 0; i < bullets.Length; i++) {
                        Destroy(bullets[i].gameObject);
                    }
                    if (GameManagerPVP.instance) {
                        GameManagerPVP.instance.AddStickmanRagdoll(transform.position);
                        var _effectDead = GameManagerPVP.instance.prefabEffectDead;
                        GameObject dieEffect = Instantiate(_effectDead, transform.position, _effectDead.transform.rotation);
                        // The effect keeps the tank's x/z but uses the prefab's own height.
                        dieEffect.transform.position = new Vector3(dieEffect.transform.position.x, _effectDead.transform.position.y, dieEffect.transform.position.z);
                        if (SoundManager.instance) {
                            SoundManager.instance.PlaySound(explosionSound, 1f);
                        }
                        Destroy(dieEffect, 2f);
                    }
                    Destroy(transform.parent.gameObject);
                    inGameMenu.Win();
                }
                if (PhotonNetworkManager.instance.vsBot == false) {
                    photonView.RPC("SendPlayerDeath", PhotonTargets.Others);
                }
            } else {
                if (SoundManager.instance) {
                    SoundManager.instance.PlaySound(hitSound, 0.6f);
                }
            }

            // The chosen effect plays at the tank with the prefab's height and is removed after 2
            // seconds.
            if (go) {
                GameObject effectGo = Instantiate(go, transform.position, go.transform.rotation);
                effectGo.transform.position = new Vector3(effectGo.transform.position.x, go.transform.position.y, effectGo.transform.position.z);
                if (SoundManager.instance) {
                    SoundManager.instance.PlaySound(explosionSound, 1f);
                }
                Destroy(effectGo, 2f);
            }
        }
    }

    /// <summary>
    /// Wraps an angle into the range [-180, 180); for example, 270 becomes -90 and 180 becomes
    /// -180.
    /// </summary>
    public float normalizeAngle(float value)
    {
        while (value < -180.0f) value += 360.0f;
        while (value >= 180.0f) value -= 360.0f;
        return value;
    }

    /// <summary>
    /// Only the owner spawns the bullet. It starts at the muzzle's position and rotation, gets its
    /// layers set, and receives the target position through Shoot before the shot animation plays.
    /// </summary>
    public virtual void AddBullet(Vector3 position, string layer, bool isHero)
    {
        if (photonView.isMine) {
            BaseBulletPVP bullet = Instantiate(bulletPrefab, spawnerBulletTransform.position, spawnerBulletTransform.rotation);
            bullet.SetLayerIgnore(layer, isHero);
            bullet.Shoot(position);
            PlayShotAnimation();
        }
    }

    /// <summary>
    /// Explosion damage has no bullet, so TakeDamage falls back to the normal hit effect.
    /// </summary>
    public void ExplosionDamage(int damage)
    {
        TakeDamage(damage, null);
    }

    public void PlayShotAnimation()
    {
        TowerKickBack();
        if (shotAnimationParticle) {
            shotAnimationParticle.Play();
        }
        if (SoundManager.instance) {
            SoundManager.instance.PlaySound(shootSound, 1f);
        }
    }

    public void TowerKickBack()
    {
        // Builds a 0.3-unit offset in local x/z from the turret's local yaw, shifted by -90 and
        // startAngleTowerObject, for the recoil push.
        float angle = (tankTowerObject.transform.localEulerAngles.y - 90 + startAngleTowerObject) * Mathf.Deg2Rad;
            Vector3 endPos = new Vector3(Mathf.Sin(angle) * 0.3f, 0, Mathf.Cos(angle) * 0.3f);
        StartCoroutine(TowerKickBack(startPositionTowerObject, startPositionTowerObject + endPos, 0.07f));
    }

    /// <summary>
    /// Moves the turret from pos1 to pos2 and back, each leg taking about time seconds of frames.
    /// Because t advances by deltaTime/time, a 0.07 s leg lasts roughly four frames at 60 fps.
    /// </summary>
    private IEnumerator TowerKickBack(Vector3 pos1, Vector3 pos2, float time)
    {
        for (float t = 0.0f; t < 1.0f; t += (Time.deltaTime / time)) {
            tankTowerObject.transform.localPosition = Vector3.Lerp(pos1, pos2, t);
            yield return null;
        }

        for (float t = 0.0f; t < 1.0f; t += (Time.deltaTime / time)) {
            tankTowerObject.transform.localPosition = Vector3.Lerp(pos2, pos1, t);
            yield return null;
        }
    }
}
