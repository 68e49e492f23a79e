/*
 * Lets an enemy count as always having a clear shot, so it fires whenever reloaded and aims each
 * bullet at the hero's world position.
 */
using UnityEngine;

public class EnemyTank2 : BaseEnemyTank
{
    protected override bool IsAccessShoot()
    {
        return true;
    }

    public override void AddBullet(Vector3 position)
    {
        BaseBullet bullet = Instantiate(bulletPrefab, spawnerBulletTransform.position, spawnerBulletTransform.rotation);
        bullet.SetLayer(isHero);
        bullet.Shoot(GameManager.hero.transform.position);
        PlayShotAnimation();
    }
}
