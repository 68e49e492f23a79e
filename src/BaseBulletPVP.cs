/*
 * Base projectile component that faces its direction of travel, chooses its collision layers by
 * side, and spawns a short-lived hit effect.
 */
using UnityEngine;

public class BaseBulletPVP : MonoBehaviour
{
    /// <summary>
    /// Damage value read by the tank that receives this bullet in TakeDamage.
    /// </summary>
    public int damage = 1;
    public Transform rotateView;
    public bool isExplosionDamage;
    public GameObject trailHero;
    public GameObject trailEnemy;
    private Vector3 prevPosition;

    void Awake() {
        prevPosition = transform.position;
    }

    /// <summary>
    /// Puts hero and enemy bullets on layers that ignore each other, then also ignores the layer
    /// named by layer, which AddBullet passes as the shooter's own layer.
    /// </summary>
    public virtual void SetLayerIgnore(string layer, bool isHero)
    {
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("BulletHero"), LayerMask.NameToLayer("BulletEnemy"), true);
        if (isHero == true) {
            gameObject.layer = LayerMask.NameToLayer("BulletHero");
        } else {
            gameObject.layer = LayerMask.NameToLayer("BulletEnemy");
        }
        Physics.IgnoreLayerCollision(gameObject.layer, LayerMask.NameToLayer(layer), true);
        // Exactly one of the two trails is shown, chosen by which side fired.
        trailHero.SetActive(isHero);
        trailEnemy.SetActive(!isHero);
    }

    public virtual void Shoot(Vector3 position)
    {
        
    }

    void FixedUpdate()
    {
        RotateBullet();
    }

    /// <summary>
    /// Aims the bullet along its displacement since the last physics step.
    /// </summary>
    public void RotateBullet()
    {
        Vector3 velocity = transform.position - prevPosition;
        // A zero displacement is skipped because it gives no direction to look along.
        if (velocity != Vector3.zero) {
            Quaternion rotation = Quaternion.LookRotation(velocity);
            transform.localRotation = rotation;
        }
        prevPosition = transform.position;
    }

    public void AddEffectShotWall() {
        if (GameManager.instance && GameManager.instance.prefabEffectNormalDamage) {
            GameObject effectNormalDamage = Instantiate(GameManager.instance.prefabEffectNormalDamage, transform.position, Quaternion.identity);
            // The effect object is removed after 2 seconds.
            Destroy(effectNormalDamage, 2f);
        }
    }
}
