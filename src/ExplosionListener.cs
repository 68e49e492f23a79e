/*
 * Anything a blast can hurt: Explosion looks it up on whatever enters its trigger and calls
 * ExplosionDamage with the blast's damage. Tanks, networked tanks and barrels implement it.
 */
public interface ExplosionListener
{
    void ExplosionDamage(int damage);
}
