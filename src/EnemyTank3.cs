/*
 * Fires a fan of three bullets per shot, rotated about y by +angleVariance, 0 and -angleVariance;
 * with 5, that is 5°, 0° and -5°.
 */
using UnityEngine;

public class EnemyTank3 : BaseEnemyTank
{
    public float angleVariance = 5;

    public override void AddBullet(Vector3 position)
    {
        Vector3 angle = spawnerBulletTransform.eulerAngles;

        for (int i = 0; i < 3; i++)
        {
            Quaternion angleQuaternion = Quaternion.Euler(angle.x, angle.y - angleVariance * (i - 1), angle.z);
            BaseBullet bullet = Instantiate(bulletPrefab, spawnerBulletTransform.position, angleQuaternion);
            bullet.SetLayer(isHero);
            bullet.Shoot(position);
            // This runs once per bullet, so every shot plays the sound, particles and recoil three
            // times.
            PlayShotAnimation();
        }
    }
}
