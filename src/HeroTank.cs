/*
 * The player's tank in a level, the single-player twin of HeroTankPVP. It is GameManager.hero
 * from Awake and starts with double health after the x2 rewarded video. With touch control off it
 * drives from the keyboard axes and fires at a mouse click; otherwise the control panels call
 * MoveTo and CalculateAngleTower. AddBullet fires by typeBullet: the arcing bullets fly to the
 * ground point under the aimed screen point.
 */
using UnityEngine;

public class HeroTank : BaseTank
{
    public enum TypeBullets
    {
        OneBounce,
        Triple,
        Curve,
        MineCurve,
        Power,
    }

    public TypeBullets typeBullet;
    public BaseBullet bulletPrefabTriple;
    public BaseBullet bulletPrefabCurve;
    public BaseBullet bulletPrefabMineCurve;
    public BaseBullet bulletPrefabPower;
    /// <summary>
    /// Points on the hull that the enemies' line-of-sight rays aim at.
    /// </summary>
    public Transform checkHit1;
    public Transform checkHit2;
    /// <summary>
    /// Aim markers: transformAim1 for the straight bullets, transformAim2 for the arcing ones.
    /// </summary>
    public Transform transformAim1;
    public Transform transformAim2;
    public float angleVariance = 5;

    private void Awake()
    {
        GameManager.hero = this;
        isHero = true;

        if (LevelProgressManager.instance && LevelProgressManager.instance.isDoubleHealth)
        {
            countHealth *= 2;
        }
    }

    private void FixedUpdate()
    {
        if (!OthersManager.IsTouchControl())
        {
            moveVec = new Vector3(-Input.GetAxis("Vertical"), 0, Input.GetAxis("Horizontal"));
        }

        UpdateTankPosition();
    }

    protected override void Update()
    {
        if (!OthersManager.IsTouchControl() && Input.GetMouseButtonDown(0))
        {
            CalculateAngleTower(Input.mousePosition, true);
        }

        base.Update();
    }

    public override void AddBullet(Vector3 position)
    {
        switch (typeBullet)
        {
            case TypeBullets.Triple:
                Vector3 angle = spawnerBulletTransform.eulerAngles;
                for (int i = 0; i < 3; i++)
                {
                    FireBullet(bulletPrefabTriple, position, Quaternion.Euler(angle.x, angle.y - angleVariance * (i - 1), angle.z));
                }
                break;

            case TypeBullets.Curve:
                FireBullet(bulletPrefabCurve, GetGroundPoint(position), spawnerBulletTransform.rotation);
                break;

            case TypeBullets.MineCurve:
                FireBullet(bulletPrefabMineCurve, GetGroundPoint(position), spawnerBulletTransform.rotation);
                break;

            case TypeBullets.Power:
                FireBullet(bulletPrefabPower, position, spawnerBulletTransform.rotation);
                break;

            default:
                FireBullet(bulletPrefab, position, spawnerBulletTransform.rotation);
                break;
        }

        PlayShotAnimation();
    }

    private void FireBullet(BaseBullet prefab, Vector3 position, Quaternion rotation)
    {
        BaseBullet bullet = Instantiate(prefab, spawnerBulletTransform.position, rotation);
        bullet.SetLayer(isHero);
        bullet.Shoot(position);
    }

    /// <summary>
    /// Where the ray through the screen point meets the ground plane at the tank's height.
    /// </summary>
    private Vector3 GetGroundPoint(Vector3 screenPosition)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        float distance = (transform.position.y - ray.origin.y) / ray.direction.y;

        return ray.origin + ray.direction * distance;
    }

    public void Disabled()
    {
        isSleepMove = true;
    }

    public void NoTakingDamage()
    {
        noTakingDamage = true;
    }
}
